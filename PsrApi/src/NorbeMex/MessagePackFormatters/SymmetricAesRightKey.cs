namespace NorbeMex.MessagePackFormatters
{
    /// <summary>
    /// A right's 32-byte AES key.
    /// </summary>
    public class SymmetricAesRightKey
    {
        public byte[] Key { get; set; }
    }
}
