using System.IO;
using NorbeMex.Extensions;
using PsrApi.Internals;
using PsrApi.Internals.EncryptionHelpers;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// PsrEncryption's password form: AES-CBC with a key derived from the password by PBKDF2-SHA1.
    /// Bytes: salt, iv and cipher, each after the separator; files: salt and iv, then the cipher.
    /// </summary>
    public class PasswordEncryptionProviderV1 : IEncryptionProvider, IFileEncryptionProvider
    {
        /// <summary>
        /// PsrEncryption's files start with the int 1; the engine's tag byte is its first byte, the
        /// other three are written here.
        /// </summary>
        private static readonly byte[] FileVersionRest = new byte[3];

        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.Pbkdf2Sha1_AesCbc;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            PsrAes aes = PsrEncryptionForm.NewAes(key, out byte[] salt);
            byte[] separator = PsrEncryptionForm.Separator;
            return PsrStringExtensions.BytesConcat(new[] { separator, salt, separator, aes.Iv, separator, aes.Encrypt(plainValue) });
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            // The payload starts with a separator, so the parts keep PsrEncryption's indexes.
            byte[][] parts = encryptedValue.BytesSeparate(PsrEncryptionForm.Separator);
            return PsrEncryptionForm.Aes(key, parts[1], parts[2]).Decrypt(parts[3]);
        }

        public void EncryptFile(byte[] key, Stream plainStream, Stream encryptedStream)
        {
            PsrAes aes = PsrEncryptionForm.NewAes(key, out byte[] salt);
            PsrEncryptionForm.Write(encryptedStream, FileVersionRest, salt, aes.Iv, aes.Encrypt(plainStream.ToByteArray()));
        }

        public void DecryptFile(byte[] key, Stream encryptedStream, Stream plainStream)
        {
            PsrEncryptionForm.Read(encryptedStream, FileVersionRest.Length);
            byte[] salt = PsrEncryptionForm.Read(encryptedStream, PsrEncryptionForm.SaltLength);
            byte[] iv = PsrEncryptionForm.Read(encryptedStream, PsrEncryptionForm.IvLength);
            PsrEncryptionForm.DecryptRest(PsrEncryptionForm.Aes(key, salt, iv), encryptedStream, plainStream, EncryptionChain);
        }
    }
}
