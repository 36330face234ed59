using System.IO;
using NorbeMex.Exceptions;
using NorbeMex.Extensions;
using PsrApi.Internals;
using PsrApi.Internals.EncryptionHelpers;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// What PsrEncryption's RSA and password forms share: the separator between the parts of the
    /// byte form, and AES-CBC with a key derived from a secret by PBKDF2-SHA1.
    /// </summary>
    internal static class PsrEncryptionForm
    {
        public const int SaltLength = 16;
        public const int IvLength = 16;

        public static readonly byte[] Separator = { 0x01, 0x05, 0x00, 0x05 };

        /// <summary>
        /// AES with a new salt and iv
        /// </summary>
        public static PsrAes NewAes(byte[] secret, out byte[] salt)
        {
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(secret))
            {
                salt = pbkdf2.Salt;
                return new PsrAes(pbkdf2.Key);
            }
        }

        public static PsrAes Aes(byte[] secret, byte[] salt, byte[] iv)
        {
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(secret, salt))
            {
                return new PsrAes(pbkdf2.Key, iv);
            }
        }

        public static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.Read(bytes, 0, count);
            return bytes;
        }

        public static void Write(Stream stream, params byte[][] parts)
        {
            byte[] bytes = PsrStringExtensions.BytesConcat(parts);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Decrypts the rest of the encrypted stream into the plain stream
        /// </summary>
        public static void DecryptRest(PsrAes aes, Stream encryptedStream, Stream plainStream, JalrotorEncryptionChain encryptionChain)
        {
            byte[] plain = aes.Decrypt(encryptedStream.ToByteArray())
                ?? throw new DecryptionInvalidKeyException(encryptionChain, "Invalid key used for decryption");
            Write(plainStream, plain);
        }
    }
}
