using System;
using NorbeMex.Keys;

namespace NorbeMex.Exceptions
{
    /// <summary>
    /// The key given for decryption is not of the type the value's chain needs; the used type is
    /// null when no type could be detected.
    /// </summary>
    public class DecryptionInvalidKeyTypeException : Exception
    {
        public DecryptionInvalidKeyTypeException(JalrotorKeyType? usedKeyType, JalrotorKeyType expectedKeyType, string message)
            : base(message)
        {
            UsedKeyType = usedKeyType;
            ExpectedKeyType = expectedKeyType;
        }

        public JalrotorKeyType? UsedKeyType { get; }

        public JalrotorKeyType ExpectedKeyType { get; }
    }
}
