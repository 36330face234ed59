using System;

namespace NorbeMex.Exceptions
{
    /// <summary>
    /// A value of the given chain could not be decrypted with the key given.
    /// </summary>
    public class DecryptionInvalidKeyException : Exception
    {
        public DecryptionInvalidKeyException(JalrotorEncryptionChain encryptionChain, string message)
            : base(message)
        {
            EncryptionChain = encryptionChain;
        }

        public DecryptionInvalidKeyException(JalrotorEncryptionChain encryptionChain, string message, Exception innerException)
            : base(message, innerException)
        {
            EncryptionChain = encryptionChain;
        }

        public JalrotorEncryptionChain EncryptionChain { get; }
    }
}
