/*
 * Serializes a right's AES key as a one-field array holding the key bytes as MessagePack binary. A
 * nil key round-trips as null, and the key length is not checked here.
 */
using MessagePack;

namespace NorbeMex.MessagePackFormatters
{
    public class SymmetricAesRightKeyFormatter : KeyRecordFormatter<SymmetricAesRightKey>
    {
        public SymmetricAesRightKeyFormatter() : base(1)
        {
        }

        protected override void WriteFields(ref MessagePackWriter writer, SymmetricAesRightKey value, MessagePackSerializerOptions options)
        {
            writer.Write(value.Key);
        }

        protected override SymmetricAesRightKey ReadFields(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            return new SymmetricAesRightKey { Key = ReadBytes(ref reader) };
        }
    }
}
