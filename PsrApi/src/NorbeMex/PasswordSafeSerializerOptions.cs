/*
 * Supplies MessagePack's standard serializer options, with the resolver replaced by
 * PasswordSafeResolvers.AllResolvers.
 */
using MessagePack;

namespace NorbeMex
{
    public static class PasswordSafeSerializerOptions
    {
        public static MessagePackSerializerOptions All => MessagePackSerializerOptions.Standard.WithResolver(PasswordSafeResolvers.AllResolvers);
    }
}
