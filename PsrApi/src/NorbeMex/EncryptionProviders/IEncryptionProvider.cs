namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// Encrypts and decrypts the payload of one encryption chain; the chain tag byte before the
    /// payload is the engine's.
    /// </summary>
    public interface IEncryptionProvider
    {
        JalrotorEncryptionChain EncryptionChain { get; }

        byte[] Encrypt(byte[] key, byte[] plainValue);

        byte[] Decrypt(byte[] key, byte[] encryptedValue);
    }
}
