using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Parameters;

namespace NorbeMex.AsymmetricEncryption.ECC.Serialization
{
    /// <summary>
    /// Turns EC keys, as BouncyCastle parameters or .NET ECParameters, into bytes and back.
    /// </summary>
    public interface IEcParameterSerializer
    {
        byte[] SerializePublicKey(ECPublicKeyParameters publicKey);

        byte[] SerializePrivateKey(ECPrivateKeyParameters privateKey, ECPublicKeyParameters publicKey);

        byte[] SerializePublicKey(ECParameters publicKey);

        byte[] SerializePrivateKey(ECParameters privateKey);

        ECPublicKeyParameters DeserializePublicKey(byte[] publicKeyBytes);

        ECPrivateKeyParameters DeserializePrivateKey(byte[] privateKeyBytes);
    }
}
