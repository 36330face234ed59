/*
 * Wraps MessagePack serialization with the project's custom options, and converts EC keys in both
 * BouncyCastle and .NET ECParameters form to and from bytes. The conversions go through one shared
 * MessagePack EC parameter serializer. That serializer is built once, when the class is first
 * initialised, from P-521 domain parameters, so every key conversion here uses that curve.
 */
using System.Security.Cryptography;
using MessagePack;
using NorbeMex.AsymmetricEncryption.ECC.Serialization;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Crypto.Parameters;

namespace NorbeMex.Utils
{
    /// <summary>
    /// Bridge class to have the complete interface of the encryption lib available as public
    /// </summary>
    public static class EncryptionSerializer
    {
        private const string EccCurveName = "P-521";
        /// <summary>
        /// Being static readonly, this is created once and shared by every key conversion method in
        /// the class.
        /// </summary>
        private static readonly IEcParameterSerializer ParameterSerializer = new MessagePackEcParameterSerializer(DomainParameters());

        public static byte[] Serialize<T>(T obj)
        {
            // Uses the custom options so the registered key formatters apply; Deserialize must use
            // the same options to read the bytes back.
            return MessagePackSerializer.Serialize(obj, PasswordSafeSerializerOptions.All);
        }

        public static T Deserialize<T>(byte[] serializedString)
        {
            return MessagePackSerializer.Deserialize<T>(serializedString, PasswordSafeSerializerOptions.All);
        }

        public static byte[] PublicKeyToBytes(ECPublicKeyParameters publicKey)
        {
            return ParameterSerializer.SerializePublicKey(publicKey);
        }

        public static byte[] PrivateKeyToBytes(ECPrivateKeyParameters privateKey, ECPublicKeyParameters publicKey)
        {
            return ParameterSerializer.SerializePrivateKey(privateKey, publicKey);
        }

        public static byte[] PublicKeyToBytes(ECParameters publicKey)
        {
            return ParameterSerializer.SerializePublicKey(publicKey);
        }

        public static byte[] PrivateKeyToBytes(ECParameters publicKey)
        {
            return ParameterSerializer.SerializePrivateKey(publicKey);
        }

        public static ECPublicKeyParameters BytesToPublicKey(byte[] publicKeyBytes)
        {
            return ParameterSerializer.DeserializePublicKey(publicKeyBytes);
        }

        public static ECPrivateKeyParameters BytesToPrivateKey(byte[] privateKeyBytes)
        {
            return ParameterSerializer.DeserializePrivateKey(privateKeyBytes);
        }

        public static ECDomainParameters DomainParameters()
        {
            // Copies the curve, base point G, order N, cofactor H and seed of the named NIST curve
            // into BouncyCastle domain parameters; each call builds a new object.
            var p = NistNamedCurves.GetByName(EccCurveName);
            return new ECDomainParameters(p.Curve, p.G, p.N, p.H, p.GetSeed());
        }
    }
}
