/*
 * Serializes a right's password as a one-field array whose element is the password bytes as
 * MessagePack binary. Reading refuses any other array length and gives a nil password back as
 * null.
 */
using MessagePack;

namespace NorbeMex.MessagePackFormatters
{
    public class SymmetricPasswordRightKeyFormatter : KeyRecordFormatter<SymmetricPasswordRightKey>
    {
        public SymmetricPasswordRightKeyFormatter() : base(1)
        {
        }

        protected override void WriteFields(ref MessagePackWriter writer, SymmetricPasswordRightKey value, MessagePackSerializerOptions options)
        {
            writer.Write(value.Password);
        }

        protected override SymmetricPasswordRightKey ReadFields(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            return new SymmetricPasswordRightKey { Password = ReadBytes(ref reader) };
        }
    }
}
