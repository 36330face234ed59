/*
 * Encryption writes a fresh nonce followed by BouncyCastle's GCM output of ciphertext and tag.
 * Decryption reads the nonce from the front and lets GCM check the tag. The padding and ECC
 * providers reuse the internal static methods with keys they produce themselves.
 */
using System.Linq;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// AES-GCM with a 32-byte key: a random 12-byte nonce, then the cipher with its 16-byte tag.
    /// </summary>
    public class AesGcmEncryptionProvider : IEncryptionProvider
    {
        private const int NonceLength = 12;
        private const int TagBits = 128;
        /// <summary>
        /// One shared generator makes every nonce.
        /// </summary>
        private static readonly SecureRandom Random = new SecureRandom();

        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.AesGcm;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            return AesGcmEncrypt(key, plainValue);
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            return AesGcmDecrypt(key, encryptedValue);
        }

        internal static byte[] AesGcmEncrypt(byte[] key, byte[] plainValue)
        {
            byte[] nonce = RandomBytes(NonceLength);
            // For example, a 5-byte value gives 12 nonce bytes, 5 cipher bytes and a 16-byte tag,
            // 33 bytes in all.
            return nonce.Concat(Process(true, key, nonce, plainValue, 0)).ToArray();
        }

        /// <summary>
        /// Throws InvalidCipherTextException when the tag does not match (a wrong key)
        /// </summary>
        internal static byte[] AesGcmDecrypt(byte[] key, byte[] encryptedValue)
        {
            byte[] nonce = encryptedValue.Take(NonceLength).ToArray();
            // The whole buffer goes in with offset 12, so the nonce is skipped without copying the
            // rest.
            return Process(false, key, nonce, encryptedValue, NonceLength);
        }

        internal static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            Random.NextBytes(bytes);
            return bytes;
        }

        private static byte[] Process(bool forEncryption, byte[] key, byte[] nonce, byte[] input, int offset)
        {
            var cipher = new GcmBlockCipher(new AesEngine());
            cipher.Init(forEncryption, new AeadParameters(new KeyParameter(key), TagBits, nonce));
            // GetOutputSize adds the tag length when encrypting and removes it when decrypting, so
            // 21 input bytes after the nonce give 5.
            byte[] output = new byte[cipher.GetOutputSize(input.Length - offset)];
            int length = cipher.ProcessBytes(input, offset, input.Length - offset, output, 0);
            // DoFinal writes the tag when encrypting and checks it when decrypting, before the
            // output is returned.
            cipher.DoFinal(output, length);
            return output;
        }
    }
}
