using System.Linq;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// AES-GCM as <see cref="AesGcmEncryptionProvider"/> of the value padded to whole blocks of 16
    /// bytes, so the cipher hides the value's exact length. Each padding byte holds the padding's
    /// length (1 to 16).
    /// </summary>
    public class AesGcmWithPaddingEncryptionProvider : IEncryptionProvider
    {
        private const int BlockLength = 16;

        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.AesGcm_withPadding;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            return AesGcmEncryptionProvider.AesGcmEncrypt(key, Pad(plainValue));
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            return Unpad(AesGcmEncryptionProvider.AesGcmDecrypt(key, encryptedValue));
        }

        internal static byte[] Pad(byte[] value)
        {
            int paddingLength = BlockLength - value.Length % BlockLength;
            return value.Concat(Enumerable.Repeat((byte)paddingLength, paddingLength)).ToArray();
        }

        internal static byte[] Unpad(byte[] value)
        {
            return value.Take(value.Length - value[value.Length - 1]).ToArray();
        }
    }
}
