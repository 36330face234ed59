using System.Linq;
using NorbeMex.Utils;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// An ephemeral P-521 key pair agrees a secret with the recipient's public key (ECDH), which
    /// HKDF-SHA256 makes into the key of <see cref="AesGcmEncryptionProvider"/>: the ephemeral
    /// public point (uncompressed), then the AES-GCM payload. Encrypts with the public key and
    /// decrypts with the private key, both in <see cref="EncryptionSerializer"/>'s form.
    /// </summary>
    public class EccEncryptionProvider : IEncryptionProvider
    {
        private static readonly ECDomainParameters Domain = EncryptionSerializer.DomainParameters();
        /// <summary>
        /// The uncompressed point's marker byte and both coordinates
        /// </summary>
        private static readonly int PointLength = 1 + 2 * ((Domain.Curve.FieldSize + 7) / 8);

        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.Ecdh_HkdfSha256_AesGcm;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Domain, new SecureRandom()));
            AsymmetricCipherKeyPair ephemeral = generator.GenerateKeyPair();
            byte[] aesKey = AgreeKey((ECPrivateKeyParameters)ephemeral.Private, EncryptionSerializer.BytesToPublicKey(key));
            byte[] ephemeralPoint = ((ECPublicKeyParameters)ephemeral.Public).Q.GetEncoded(false);
            return ephemeralPoint.Concat(AesGcmEncryptionProvider.AesGcmEncrypt(aesKey, plainValue)).ToArray();
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            var ephemeralKey = new ECPublicKeyParameters(Domain.Curve.DecodePoint(encryptedValue.Take(PointLength).ToArray()), Domain);
            byte[] aesKey = AgreeKey(EncryptionSerializer.BytesToPrivateKey(key), ephemeralKey);
            return AesGcmEncryptionProvider.AesGcmDecrypt(aesKey, encryptedValue.Skip(PointLength).ToArray());
        }

        private static byte[] AgreeKey(ECPrivateKeyParameters privateKey, ECPublicKeyParameters publicKey)
        {
            var agreement = new ECDHBasicAgreement();
            agreement.Init(privateKey);
            byte[] secret = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(publicKey));
            var hkdf = new HkdfBytesGenerator(new Sha256Digest());
            hkdf.Init(new HkdfParameters(secret, null, null));
            byte[] aesKey = new byte[32];
            hkdf.GenerateBytes(aesKey, 0, aesKey.Length);
            return aesKey;
        }
    }
}
