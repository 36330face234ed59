/*
 * Derives a key from a password with Rfc2898DeriveBytes (PBKDF2; 1000 iterations, a 16-byte salt
 * and a 32-byte key by default). The salt is either freshly random or supplied, so the salt from
 * the first constructor must be stored and passed back to the second to derive the same key again.
 */
using System;
using System.Security.Cryptography;

namespace PsrApi.Internals.EncryptionHelpers
{
    public class PsrPbkdf2 : IDisposable
    {
        private readonly int _keyBytes;
        private readonly byte[] _salt;
        private readonly Rfc2898DeriveBytes _2898DeriveBytes;
        private byte[] _key;

        public PsrPbkdf2(byte[] password, int iteration = 1000, int saltBytes = 16, int keyBytes = 32)
        {
            _keyBytes = keyBytes;
            _salt = new byte[saltBytes];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(_salt);
            }
            _2898DeriveBytes = new Rfc2898DeriveBytes(password, _salt, iteration);
        }

        public PsrPbkdf2(byte[] password, byte[] salt, int iteration = 1000, int keyBytes = 32)
        {
            _keyBytes = keyBytes;
            _salt = salt;
            _2898DeriveBytes = new Rfc2898DeriveBytes(password, _salt, iteration);
        }

        /// <summary>
        /// Cached on first read, because each further GetBytes call continues the derived stream
        /// and would return different bytes.
        /// </summary>
        public byte[] Key => _key ?? (_key = _2898DeriveBytes?.GetBytes(_keyBytes));

        public byte[] Salt => _salt;

        public void Dispose()
        {
            _2898DeriveBytes?.Dispose();
        }
    }
}
