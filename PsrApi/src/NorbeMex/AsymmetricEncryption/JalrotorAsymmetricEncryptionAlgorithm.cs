/*
 * Names the two asymmetric algorithm families that callers choose between.
 */
namespace NorbeMex.AsymmetricEncryption
{
    public enum JalrotorAsymmetricEncryptionAlgorithm
    {
        Rsa,
        Ecc
    }
}
