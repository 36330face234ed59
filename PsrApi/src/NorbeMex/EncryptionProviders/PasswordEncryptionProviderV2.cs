using System.Linq;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// The password derived by PBKDF2-SHA256 into the key of <see cref="AesGcmEncryptionProvider"/>:
    /// a random 16-byte salt, then the AES-GCM payload.
    /// </summary>
    public class PasswordEncryptionProviderV2 : IEncryptionProvider
    {
        private const int Iterations = 10000;
        private const int SaltLength = 16;

        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.Pbkdf2Sha256_AesGcm;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            byte[] salt = AesGcmEncryptionProvider.RandomBytes(SaltLength);
            return salt.Concat(AesGcmEncryptionProvider.AesGcmEncrypt(DeriveKey(key, salt, Iterations), plainValue)).ToArray();
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            return AesGcmEncryptionProvider.AesGcmDecrypt(DeriveKey(key, encryptedValue, Iterations), encryptedValue.Skip(SaltLength).ToArray());
        }

        /// <summary>
        /// A 32-byte key from the password and the salt the value starts with
        /// </summary>
        internal static byte[] DeriveKey(byte[] password, byte[] saltedValue, int iterations)
        {
            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(password, saltedValue.Take(SaltLength).ToArray(), iterations);
            return ((KeyParameter)generator.GenerateDerivedMacParameters(256)).GetKey();
        }
    }
}
