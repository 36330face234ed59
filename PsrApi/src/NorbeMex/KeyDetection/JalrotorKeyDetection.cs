using System;
using NorbeMex.Keys;
using NorbeMex.Utils;
using PsrApi.Internals;

namespace NorbeMex.KeyDetection
{
    /// <summary>
    /// Tells from its bytes which kind of key a decryption key is.
    /// </summary>
    public static class JalrotorKeyDetection
    {
        private const int AesKeyLength = 32;

        /// <summary>
        /// Rsa for a key in PsrRsa's form (base64 of the RSAKeyValue Xml), Ecc for a private key in
        /// EncryptionSerializer's form, Aes for a 32-byte key; null when no type fits.
        /// </summary>
        public static JalrotorKeyType? GetDecryptionKeyType(byte[] key)
        {
            if (IsRsaKey(key))
            {
                return JalrotorKeyType.Rsa;
            }
            if (IsEccPrivateKey(key))
            {
                return JalrotorKeyType.Ecc;
            }
            if (key.Length == AesKeyLength)
            {
                return JalrotorKeyType.Aes;
            }
            return null;
        }

        private static bool IsRsaKey(byte[] key)
        {
            try
            {
                return Convert.FromBase64String(key.GetText()).GetText().StartsWith("<RSAKeyValue>", StringComparison.Ordinal);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static bool IsEccPrivateKey(byte[] key)
        {
            try
            {
                EncryptionSerializer.BytesToPrivateKey(key);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
