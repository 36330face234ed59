using System;
using System.IO;
using System.Security.Cryptography;
using NorbeMex.Extensions;
using PsrApi.Internals;
using PsrApi.Internals.EncryptionHelpers;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// PsrEncryption's RSA form: a random AES key, encrypted with the RSA public key, is derived by
    /// PBKDF2-SHA1 into the AES-CBC key. Keys are PsrRsa's key bytes (base64 encoded Xml).
    /// Bytes: salt, encrypted key, iv and cipher, each after the separator; files: behind the
    /// engine's four zero bytes, salt, encrypted key and iv, then the cipher.
    /// </summary>
    public class RsaEncryptionProvider : IEncryptionProvider, IFileEncryptionProvider, IAsymmetricEncryptionProvider
    {
        public JalrotorEncryptionChain EncryptionChain => JalrotorEncryptionChain.Rsa_Pbkdf2Sha1_AesCbc;

        public byte[] Encrypt(byte[] key, byte[] plainValue)
        {
            PsrAes aes = NewAes(key, out byte[] salt, out byte[] encryptedAesKey);
            byte[] separator = PsrEncryptionForm.Separator;
            return PsrStringExtensions.BytesConcat(new[] { separator, salt, separator, encryptedAesKey, separator, aes.Iv, separator, aes.Encrypt(plainValue) });
        }

        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            return Decrypt(new PsrRsa { PrivateKey = key }.Decrypt, encryptedValue);
        }

        /// <summary>
        /// Decrypts with any RSA key object, e.g. a certificate's key
        /// </summary>
        public byte[] DecryptWithAsymmetricAlgorithm(AsymmetricAlgorithm asymmetricAlgorithm, byte[] encryptedValue)
        {
            RSA rsa = (RSA)asymmetricAlgorithm;
            return Decrypt(encryptedAesKey => rsa.Decrypt(encryptedAesKey, RSAEncryptionPadding.Pkcs1), encryptedValue);
        }

        public void EncryptFile(byte[] key, Stream plainStream, Stream encryptedStream)
        {
            PsrAes aes = NewAes(key, out byte[] salt, out byte[] encryptedAesKey);
            PsrEncryptionForm.Write(encryptedStream, salt, encryptedAesKey, aes.Iv, aes.Encrypt(plainStream.ToByteArray()));
        }

        public void DecryptFile(byte[] key, Stream encryptedStream, Stream plainStream)
        {
            byte[] salt = PsrEncryptionForm.Read(encryptedStream, PsrEncryptionForm.SaltLength);
            PsrRsa rsa = new PsrRsa { PrivateKey = key };
            // The encrypted AES key is as long as the RSA key, as PsrEncryption writes it
            byte[] aesKey = rsa.Decrypt(PsrEncryptionForm.Read(encryptedStream, rsa.KeySize / 8));
            byte[] iv = PsrEncryptionForm.Read(encryptedStream, PsrEncryptionForm.IvLength);
            PsrEncryptionForm.DecryptRest(PsrEncryptionForm.Aes(aesKey, salt, iv), encryptedStream, plainStream, EncryptionChain);
        }

        private static PsrAes NewAes(byte[] publicKey, out byte[] salt, out byte[] encryptedAesKey)
        {
            byte[] aesKey = new byte[32];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(aesKey);
            }
            encryptedAesKey = new PsrRsa { PublicKey = publicKey }.Encrypt(aesKey);
            return PsrEncryptionForm.NewAes(aesKey, out salt);
        }

        private static byte[] Decrypt(Func<byte[], byte[]> decryptAesKey, byte[] encryptedValue)
        {
            // The payload starts with a separator, so the parts keep PsrEncryption's indexes.
            byte[][] parts = encryptedValue.BytesSeparate(PsrEncryptionForm.Separator);
            return PsrEncryptionForm.Aes(decryptAesKey(parts[2]), parts[1], parts[3]).Decrypt(parts[4]);
        }
    }
}
