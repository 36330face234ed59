using NorbeMex.AsymmetricEncryption;

namespace NorbeMex.SignatureProviders
{
    /// <summary>
    /// Signs and verifies data with the keys of one asymmetric algorithm.
    /// </summary>
    public interface ISignatureProvider
    {
        JalrotorAsymmetricEncryptionAlgorithm Algorithm { get; }

        byte[] SignData(byte[] privateKey, byte[] data);

        bool VerifyData(byte[] publicKey, byte[] data, byte[] signature);
    }
}
