using NorbeMex.AsymmetricEncryption;
using PsrApi.Internals.EncryptionHelpers;

namespace NorbeMex.SignatureProviders
{
    /// <summary>
    /// RSA with SHA-512 as PsrRsa signs; keys are PsrRsa's key bytes (base64 encoded Xml).
    /// </summary>
    public class RsaSignatureProvider : ISignatureProvider
    {
        public JalrotorAsymmetricEncryptionAlgorithm Algorithm => JalrotorAsymmetricEncryptionAlgorithm.Rsa;

        public byte[] SignData(byte[] privateKey, byte[] data)
        {
            return new PsrRsa { PrivateKey = privateKey }.SignData(data);
        }

        public bool VerifyData(byte[] publicKey, byte[] data, byte[] signature)
        {
            return new PsrRsa { PublicKey = publicKey }.VerifySignData(data, signature);
        }
    }
}
