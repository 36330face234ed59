/*
 * Routes signing and verification to a provider looked up by asymmetric algorithm. The constructor
 * sizes the table to the largest enum value plus one and registers the ECC and RSA providers, each
 * in the slot named by its own Algorithm.
 */
using System;
using System.Linq;
using NorbeMex.AsymmetricEncryption;
using NorbeMex.SignatureProviders;

namespace NorbeMex
{
    public class SignatureEngine
    {
        private readonly ISignatureProvider[] _signatureProviders;

        public SignatureEngine()
        {
            var numberOfAlgorithms = Enum.GetValues(typeof(JalrotorAsymmetricEncryptionAlgorithm)).Cast<int>().Max() + 1;
            _signatureProviders = new ISignatureProvider[numberOfAlgorithms];
            UseSignatureProvider(new EccSignatureProvider());
            UseSignatureProvider(new RsaSignatureProvider());
        }

        public byte[] SignData(JalrotorAsymmetricEncryptionAlgorithm asymmetricAlgorithm, byte[] privateKey, byte[] data)
        {
            // An algorithm with no registered provider gets null and fails with
            // NullReferenceException; a value past the table throws IndexOutOfRangeException.
            return GetProvider(asymmetricAlgorithm).SignData(privateKey, data);
        }

        public bool VerifyData(JalrotorAsymmetricEncryptionAlgorithm asymmetricAlgorithm, byte[] publicKey, byte[] data, byte[] signature)
        {
            return GetProvider(asymmetricAlgorithm).VerifyData(publicKey, data, signature);
        }

        public void UseSignatureProvider(ISignatureProvider signatureProvider)
        {
            JalrotorAsymmetricEncryptionAlgorithm algorithm = signatureProvider.Algorithm;
            // A later provider for the same algorithm replaces the earlier one.
            _signatureProviders[(int) algorithm] = signatureProvider;
        }

        private ISignatureProvider GetProvider(JalrotorAsymmetricEncryptionAlgorithm algorithm)
        {
            return _signatureProviders[(int) algorithm];
        }
    }
}
