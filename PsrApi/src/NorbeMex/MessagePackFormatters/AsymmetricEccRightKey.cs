namespace NorbeMex.MessagePackFormatters
{
    /// <summary>
    /// A right's ECC key pair: its private key, which holds the public key.
    /// </summary>
    public class AsymmetricEccRightKey
    {
        public EccPrivateKey PrivateKey { get; set; }
    }
}
