/*
 * Serializes a public point as a two-field array of X, then Y, each as MessagePack binary. Reading
 * must keep that order, because the fields are positional and unnamed.
 */
using MessagePack;

namespace NorbeMex.MessagePackFormatters
{
    public class EccPublicKeyFormatter : KeyRecordFormatter<EccPublicKey>
    {
        public EccPublicKeyFormatter() : base(2)
        {
        }

        protected override void WriteFields(ref MessagePackWriter writer, EccPublicKey value, MessagePackSerializerOptions options)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
        }

        protected override EccPublicKey ReadFields(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            return new EccPublicKey { X = ReadBytes(ref reader), Y = ReadBytes(ref reader) };
        }
    }
}
