/*
 * Supplies one shared MessagePack formatter resolver that combines the five custom key formatters
 * listed below, for use by the serializer options.
 */
using MessagePack;
using MessagePack.Resolvers;
using NorbeMex.MessagePackFormatters;

namespace NorbeMex
{
    public static class PasswordSafeResolvers
    {
        private static IFormatterResolver _passwordSafeResolvers;

        public static IFormatterResolver AllResolvers
        {
            get
            {
                // The composite is built on first access and reused on later calls.
                if (_passwordSafeResolvers == null)
                {
                    _passwordSafeResolvers = CompositeResolver.Create(
                        new AsymmetricEccRightKeyFormatter(),
                        new EccPrivateKeyFormatter(),
                        new EccPublicKeyFormatter(),
                        new SymmetricAesRightKeyFormatter(),
                        new SymmetricPasswordRightKeyFormatter()
                    );
                }
                return _passwordSafeResolvers;
            }
        }
    }
}
