/*
 * Two key forms lead to the same byte layout: BouncyCastle numbers are padded here to the field
 * length, while .NET ECParameters arrays are written as they stand. Deserializing always gives
 * BouncyCastle keys bound to the domain passed to the constructor, so the bytes themselves carry
 * no curve.
 */
using System.Security.Cryptography;
using MessagePack;
using NorbeMex.MessagePackFormatters;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;

namespace NorbeMex.AsymmetricEncryption.ECC.Serialization
{
    /// <summary>
    /// Writes EC keys as the MessagePack records <see cref="EccPublicKey"/> and
    /// <see cref="EccPrivateKey"/>, each number unsigned big-endian in the field's length as .NET's
    /// ECParameters hold it, so both key forms give the same bytes. Reads them on the given curve.
    /// </summary>
    public class MessagePackEcParameterSerializer : IEcParameterSerializer
    {
        private readonly ECDomainParameters _domainParameters;
        private readonly int _fieldLength;

        public MessagePackEcParameterSerializer(ECDomainParameters domainParameters)
        {
            _domainParameters = domainParameters;
            // Bytes per coordinate, with bits rounded up: a 521-bit field gives (521 + 7) / 8 =
            // 66.
            _fieldLength = (domainParameters.Curve.FieldSize + 7) / 8;
        }

        public byte[] SerializePublicKey(ECPublicKeyParameters publicKey)
        {
            return Serialize(ToEccPublicKey(publicKey));
        }

        public byte[] SerializePrivateKey(ECPrivateKeyParameters privateKey, ECPublicKeyParameters publicKey)
        {
            // D is left-padded with zeros to the field length, so a small scalar keeps the fixed
            // width.
            return Serialize(new EccPrivateKey { D = BigIntegers.AsUnsignedByteArray(_fieldLength, privateKey.D), PublicKey = ToEccPublicKey(publicKey) });
        }

        public byte[] SerializePublicKey(ECParameters publicKey)
        {
            // The ECParameters arrays are copied in as given, with no padding; they match the
            // other form only if they already have the field length.
            return Serialize(new EccPublicKey { X = publicKey.Q.X, Y = publicKey.Q.Y });
        }

        public byte[] SerializePrivateKey(ECParameters privateKey)
        {
            return Serialize(new EccPrivateKey { D = privateKey.D, PublicKey = new EccPublicKey { X = privateKey.Q.X, Y = privateKey.Q.Y } });
        }

        public ECPublicKeyParameters DeserializePublicKey(byte[] publicKeyBytes)
        {
            EccPublicKey publicKey = MessagePackSerializer.Deserialize<EccPublicKey>(publicKeyBytes, PasswordSafeSerializerOptions.All);
            // new BigInteger(1, ...) reads the bytes as an unsigned big-endian number, so a
            // leading byte of 0x80 or more is not taken as a sign.
            var q = _domainParameters.Curve.CreatePoint(new BigInteger(1, publicKey.X), new BigInteger(1, publicKey.Y));
            return new ECPublicKeyParameters(q, _domainParameters);
        }

        public ECPrivateKeyParameters DeserializePrivateKey(byte[] privateKeyBytes)
        {
            EccPrivateKey privateKey = MessagePackSerializer.Deserialize<EccPrivateKey>(privateKeyBytes, PasswordSafeSerializerOptions.All);
            // Only D is read back; the stored public point is not used here.
            return new ECPrivateKeyParameters(new BigInteger(1, privateKey.D), _domainParameters);
        }

        private EccPublicKey ToEccPublicKey(ECPublicKeyParameters publicKey)
        {
            // Normalize brings the point into affine form, which the affine coordinate getters
            // need.
            var q = publicKey.Q.Normalize();
            return new EccPublicKey { X = BigIntegers.AsUnsignedByteArray(_fieldLength, q.AffineXCoord.ToBigInteger()), Y = BigIntegers.AsUnsignedByteArray(_fieldLength, q.AffineYCoord.ToBigInteger()) };
        }

        private static byte[] Serialize<T>(T key)
        {
            return MessagePackSerializer.Serialize(key, PasswordSafeSerializerOptions.All);
        }
    }
}
