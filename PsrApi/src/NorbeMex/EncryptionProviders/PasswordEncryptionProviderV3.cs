/*
 * Builds on V2's key derivation and the AES-GCM helpers instead of its own crypto: Encrypt draws
 * the salt, derives a 32-byte key from password and salt, pads and seals the value, then puts the
 * salt in front; Decrypt rederives the same key from the salt at the start of the value, opens the
 * rest and strips the padding, undoing Encrypt's steps in reverse order.
 */
using System.Linq;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// The password derived by 610005 rounds of PBKDF2-SHA256 into the key of
    /// <see cref="AesGcmWithPaddingEncryptionProvider"/>: a random 16-byte salt, then the padded
    /// AES-GCM payload.
    /// </summary>
    public class PasswordEncryptionProviderV3 : IEncryptionProvider
    {
        private const int Iterations = 610005;
        private const int SaltLength = 16;

        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.Pbkdf2Sha256_610005Iterations_AesGcm_withPadding;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            byte[] salt = AesGcmEncryptionProvider.RandomBytes(SaltLength);
            byte[] aesKey = PasswordEncryptionProviderV2.DeriveKey(key, salt, Iterations);
            return salt.Concat(AesGcmEncryptionProvider.AesGcmEncrypt(aesKey, AesGcmWithPaddingEncryptionProvider.Pad(plainValue))).ToArray();
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            // DeriveKey takes its salt from the first bytes of the value by V2's salt length, so
            // SaltLength here must stay equal to it.
            byte[] aesKey = PasswordEncryptionProviderV2.DeriveKey(key, encryptedValue, Iterations);
            return AesGcmWithPaddingEncryptionProvider.Unpad(AesGcmEncryptionProvider.AesGcmDecrypt(aesKey, encryptedValue.Skip(SaltLength).ToArray()));
        }
    }
}
