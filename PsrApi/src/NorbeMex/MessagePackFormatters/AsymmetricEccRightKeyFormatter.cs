/*
 * Serializes a right's ECC key pair as a one-field MessagePack array. The only element is the
 * private key record, written and read by the formatter the options' resolver returns for
 * EccPrivateKey. The base class checks nil and array length on the outer record, and the inner
 * formatter does so for the key.
 */
using MessagePack;

namespace NorbeMex.MessagePackFormatters
{
    public class AsymmetricEccRightKeyFormatter : KeyRecordFormatter<AsymmetricEccRightKey>
    {
        public AsymmetricEccRightKeyFormatter() : base(1)
        {
        }

        protected override void WriteFields(ref MessagePackWriter writer, AsymmetricEccRightKey value, MessagePackSerializerOptions options)
        {
            options.Resolver.GetFormatterWithVerify<EccPrivateKey>().Serialize(ref writer, value.PrivateKey, options);
        }

        protected override AsymmetricEccRightKey ReadFields(ref MessagePackReader reader, MessagePackSerializerOptions options)
        {
            return new AsymmetricEccRightKey { PrivateKey = options.Resolver.GetFormatterWithVerify<EccPrivateKey>().Deserialize(ref reader, options) };
        }
    }
}
