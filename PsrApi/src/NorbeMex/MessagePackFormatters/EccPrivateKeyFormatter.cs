/*
 * Serializes an ECC private key as a two-field array: the scalar D as MessagePack binary, then the
 * public key record through the resolver's EccPublicKey formatter. Reading takes the fields in
 * that same order, because they carry no names, and gives a nil D back as null.
 */
using MessagePack;

namespace NorbeMex.MessagePackFormatters
{
    public class EccPrivateKeyFormatter : KeyRecordFormatter<EccPrivateKey>
    {
        public EccPrivateKeyFormatter() : base(2)
        {
        }

        protected override void WriteFields(ref MessagePackWriter writer, EccPrivateKey value, MessagePackSerializerOptions options)
        {
            writer.Write(value.D);
            options.Resolver.GetFormatterWithVerify<EccPublicKey>().Serialize(ref writer, value.PublicKey, options);
        }

        protected override EccPrivateKey ReadFields(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            return new EccPrivateKey { D = ReadBytes(ref reader), PublicKey = options.Resolver.GetFormatterWithVerify<EccPublicKey>().Deserialize(ref reader, options) };
        }
    }
}
