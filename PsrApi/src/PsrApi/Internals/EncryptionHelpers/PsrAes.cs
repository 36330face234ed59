/*
 * Encrypts and decrypts byte arrays and files with one Rijndael instance set to CBC mode and
 * ISO10126 padding, always streaming through a CryptoStream. Key and IV are fixed at construction:
 * the one-argument constructor draws a fresh 16-byte IV from a cryptographic random generator and
 * exposes it through Iv, so a caller can store it beside the cipher text; the two-argument
 * constructor takes that IV back for decryption. The file methods take an offset, so a header the
 * caller writes before the cipher data is kept on encryption and skipped on decryption. Encrypt
 * and Decrypt return null on null input or a CryptographicException; the file and stream methods
 * let exceptions propagate.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace PsrApi.Internals.EncryptionHelpers
{
    /// <summary>
    /// AES in CBC mode with ISO10126 padding and a random or given iv.
    /// </summary>
    public class PsrAes
    {
        #region Private Members

        /// <summary>
        /// Shared by every call; each method builds its own encryptor or decryptor from it, so all
        /// calls use the same key and IV.
        /// </summary>
        private readonly Rijndael _aes;
        /// <summary>
        /// A fresh random value with the one-argument constructor; with the two-argument
        /// constructor, the caller's array itself, held by reference.
        /// </summary>
        private readonly byte[] _iv;

        #endregion

        #region Constructors

        public PsrAes(byte[] key)
        {
            // 16 bytes matches the 128-bit block size that Rijndael.Create uses by default.
            _iv = new byte[16];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(_iv);
            }
            _aes = Rijndael.Create();
            // The key must be 16, 24 or 32 bytes long, or this setter throws.
            _aes.Key = key;
            _aes.IV = _iv;
            _aes.Mode = CipherMode.CBC;
            // Padding always adds 1 to 16 bytes, so the cipher is a whole number of blocks: 20
            // clear bytes give 32 cipher bytes, and 16 clear bytes also give 32.
            _aes.Padding = PaddingMode.ISO10126;
        }

        public PsrAes(byte[] key, byte[] iv)
        {
            // In CBC mode a different IV from the one used for encryption corrupts only the first
            // decrypted block, so no error is raised.
            _iv = iv;
            _aes = Rijndael.Create();
            _aes.Key = key;
            _aes.IV = _iv;
            _aes.Mode = CipherMode.CBC;
            _aes.Padding = PaddingMode.ISO10126;
        }

        #endregion

        #region Properties

        public byte[] Iv => _iv;

        #endregion

        #region Encryption with CryptoStream

        public byte[] Encrypt(byte[] clear)
        {
            if (clear == null) return null;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, _aes.CreateEncryptor(),
                        CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(clear, 0, clear.Length);
                        // Writes the padded last block into memoryStream before the CryptoStream
                        // is disposed.
                        cryptoStream.FlushFinalBlock();
                    }
                    // Disposing the CryptoStream also disposes memoryStream, but
                    // MemoryStream.ToArray still returns the contents after disposal.
                    return memoryStream.ToArray();
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public void FileEncrypt(string clearFileName, string cipherFileName, int offset = 0)
        {
            if (!File.Exists(clearFileName)) return;

            // OpenOrCreate followed by SetLength(offset) keeps the first offset bytes the caller
            // wrote and cuts off any older content after them; with offset 36 the cipher starts at
            // byte 36.
            using (FileStream cipherStream = new FileStream(cipherFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            {
                cipherStream.SetLength(offset);
                cipherStream.Seek(offset, SeekOrigin.Begin);
                using (CryptoStream cryptoStream = new CryptoStream(cipherStream, _aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (FileStream clearStream = new FileStream(clearFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // At the end of this block, disposing the CryptoStream writes the final padded
                    // block into cipherStream before that stream closes.
                    clearStream.CopyTo(cryptoStream);
                }
            }
        }

        #endregion

        #region Decryption with CryptoStream

        public byte[] Decrypt(byte[] cipher)
        {
            if (cipher == null) return null;
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, _aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(cipher, 0, cipher.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                    return memoryStream.ToArray();
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        public void FileDecrypt(string cipherFileName, string clearFileName, int offset = 0)
        {
            // CreateNew throws if the clear file already exists, so callers delete it beforehand.
            using (FileStream clearStream = new FileStream(clearFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (CryptoStream cryptoStream = new CryptoStream(clearStream, _aes.CreateDecryptor(), CryptoStreamMode.Write))
            using (FileStream cipherStream = new FileStream(cipherFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Everything after offset must be cipher text alone, a whole number of 16-byte
                // blocks, or decrypting the final block fails.
                cipherStream.Seek(offset, SeekOrigin.Begin);
                cipherStream.CopyTo(cryptoStream);
            }
        }

        public MemoryStream StreamDecrypt(string cipherFileName, int offset = 0)
        {
            // Belongs to the caller. clearStream is disposed together with the CryptoStream, so
            // the plain text is copied into this stream first.
            MemoryStream retVal = new MemoryStream();
            using (MemoryStream clearStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(clearStream, _aes.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    using (FileStream cipherStream = new FileStream(cipherFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        cipherStream.Seek(offset, SeekOrigin.Begin);
                        cipherStream.CopyTo(cryptoStream);
                    }
                    // Decrypts the last block and removes the padding. Without this call, reading
                    // clearStream now would miss the end of the plain text.
                    cryptoStream.FlushFinalBlock();
                    clearStream.Seek(0, SeekOrigin.Begin);
                    clearStream.CopyTo(retVal);
                }
            }
            // Rewound so that the caller reads from the first plain-text byte.
            retVal.Seek(0, SeekOrigin.Begin);
            return retVal;
        }

        #endregion
    }
}
