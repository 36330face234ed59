using System.IO;

namespace NorbeMex.EncryptionProviders
{
    /// <summary>
    /// A provider with its own file form; the streams stand behind the engine's file header.
    /// </summary>
    public interface IFileEncryptionProvider
    {
        void EncryptFile(byte[] key, Stream plainStream, Stream encryptedStream);

        void DecryptFile(byte[] key, Stream encryptedStream, Stream plainStream);
    }
}
