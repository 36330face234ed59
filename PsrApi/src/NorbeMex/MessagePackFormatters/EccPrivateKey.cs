namespace NorbeMex.MessagePackFormatters
{
    /// <summary>
    /// An ECC private key: the private scalar, unsigned big-endian, with its public key.
    /// </summary>
    public class EccPrivateKey
    {
        public byte[] D { get; set; }

        public EccPublicKey PublicKey { get; set; }
    }
}
