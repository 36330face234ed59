/*
 * Signs and verifies data through Bouncy Castle. Both public methods first parse the key bytes
 * with EncryptionSerializer. CreateSigner then builds the signer, initialises it for signing or
 * for verifying, and feeds it all of the data in one block. The caller only has to finish with
 * GenerateSignature or VerifySignature.
 */
using NorbeMex.AsymmetricEncryption;
using NorbeMex.Utils;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace NorbeMex.SignatureProviders
{
    /// <summary>
    /// ECDSA with SHA-512 on P-521; keys in <see cref="EncryptionSerializer"/>'s form.
    /// </summary>
    public class EccSignatureProvider : ISignatureProvider
    {
        private const string SignatureAlgorithm = "SHA-512withECDSA";

        public JalrotorAsymmetricEncryptionAlgorithm Algorithm => JalrotorAsymmetricEncryptionAlgorithm.Ecc;

        public byte[] SignData(byte[] privateKey, byte[] data)
        {
            ISigner signer = CreateSigner(true, EncryptionSerializer.BytesToPrivateKey(privateKey), data);
            return signer.GenerateSignature();
        }

        public bool VerifyData(byte[] publicKey, byte[] data, byte[] signature)
        {
            ISigner signer = CreateSigner(false, EncryptionSerializer.BytesToPublicKey(publicKey), data);
            return signer.VerifySignature(signature);
        }

        private static ISigner CreateSigner(bool forSigning, ICipherParameters key, byte[] data)
        {
            ISigner signer = SignerUtilities.GetSigner(SignatureAlgorithm);
            // Init must come before BlockUpdate. The flag decides whether the signer produces a
            // signature with a private key or checks one with a public key.
            signer.Init(forSigning, key);
            signer.BlockUpdate(data, 0, data.Length);
            return signer;
        }
    }
}
