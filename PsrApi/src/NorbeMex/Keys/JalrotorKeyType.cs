/*
 * Kinds of decryption key that key detection tells apart from raw bytes.
 */
namespace NorbeMex.Keys
{
    public enum JalrotorKeyType
    {
        Rsa,
        Ecc,
        Aes
    }
}
