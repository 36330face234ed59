namespace NorbeMex.MessagePackFormatters
{
    /// <summary>
    /// The public point of an ECC key: its coordinates, unsigned big-endian.
    /// </summary>
    public class EccPublicKey
    {
        public byte[] X { get; set; }

        public byte[] Y { get; set; }
    }
}
