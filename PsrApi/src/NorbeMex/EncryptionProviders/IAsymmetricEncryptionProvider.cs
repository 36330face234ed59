using System.Security.Cryptography;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// A provider that also decrypts with a key pair object instead of key bytes.
    /// </summary>
    public interface IAsymmetricEncryptionProvider
    {
        byte[] DecryptWithAsymmetricAlgorithm(AsymmetricAlgorithm asymmetricAlgorithm, byte[] encryptedValue);
    }
}
