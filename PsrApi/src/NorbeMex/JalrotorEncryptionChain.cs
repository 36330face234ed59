namespace NorbeMex
{
    /// <summary>
    /// The algorithms a value is encrypted with. The value is the tag byte written before every
    /// payload. The two legacy forms keep the first byte PsrEncryption writes (0x00 RSA, 0x01
    /// password).
    /// </summary>
    public enum JalrotorEncryptionChain
    {
        Rsa_Pbkdf2Sha1_AesCbc = 0,
        Pbkdf2Sha1_AesCbc = 1,
        AesGcm = 2,
        AesGcm_withPadding = 3,
        Ecdh_HkdfSha256_AesGcm = 4,
        Pbkdf2Sha256_AesGcm = 5,
        Pbkdf2Sha256_610005Iterations_AesGcm_withPadding = 6
    }
}
