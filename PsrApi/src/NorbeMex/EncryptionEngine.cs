/*
 * Routes encryption and decryption to a provider chosen by a one-byte chain identifier, which
 * indexes a provider table that the constructor fills. Encrypt puts the chain byte in front of the
 * provider's output. Decrypt and DecryptWithAsymmetricAlgorithm read that byte back, strip it, and
 * pass the rest to the provider, turning an empty payload into null. The file methods write a
 * header, either a four-byte zero marker for Rsa_Pbkdf2Sha1_AesCbc or a single chain byte, then
 * stream through providers that implement IFileEncryptionProvider or buffer the whole content for
 * the others. Before decrypting with a non-empty key, the key type detected from its bytes must
 * match the chain.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using NorbeMex.EncryptionProviders;
using NorbeMex.Exceptions;
using NorbeMex.Extensions;
using NorbeMex.KeyDetection;
using NorbeMex.Keys;

namespace NorbeMex
{
    /// <summary>
    /// All encryptions done by web, mobile and backend to old or new databases and files have to go through here.
    /// If you encrypt something make sure to use the correct EncryptionProvider. 
    ///
    /// Contains information about the used encryption chain.
    /// Encrypts and decrypts.
    /// </summary>
    internal class EncryptionEngine
    {
        /// <summary>
        /// Provider table indexed by the integer value of JalrotorEncryptionChain; slots for chains
        /// with no registered provider stay null.
        /// </summary>
        private readonly IEncryptionProvider[] _encryptors;

        /// <summary>
        /// Encrypts a value with the provider of the given encryption chain
        /// </summary>
        /// <param name="encryptionChain">The encryption chain</param>
        /// <param name="key">The key for encryption</param>
        /// <param name="plainValue">The value in plaintext</param>
        /// <returns>The byte[] encrypted value</returns>
        public byte[] Encrypt(JalrotorEncryptionChain encryptionChain, byte[] key, byte[] plainValue)
        {
            // Null input gives null rather than a ciphertext, and Decrypt likewise maps null back
            // to null.
            if (plainValue == null)
            {
                return null;
            }
            var provider = GetProvider(encryptionChain);
            // A null provider result becomes an empty payload, so the output is then only the
            // chain byte; Decrypt turns such an empty payload back into null before handing it to
            // the provider.
            byte[] encryptedValue = provider.Encrypt(key, plainValue) ?? new byte[0];
            // The layout is [chain byte][provider output]; e.g. a chain value of 3 with 5 bytes of
            // ciphertext gives 6 bytes starting with 0x03.
            return new byte[] { (byte)encryptionChain }.Concat(encryptedValue).ToArray();
        }

        /// <summary>
        /// Decrypt a byte[] from database into decrypted object according to the first bytes
        /// </summary>
        /// <param name="key">Single key or password (<see cref="IEncryptionProvider"/></param>
        /// <param name="encryptedValue">The encrypted byte array</param>
        /// <returns>The decrypted value as byte[]</returns>
        public byte[] Decrypt(byte[] key, byte[] encryptedValue)
        {
            if (encryptedValue == null)
            {
                return null;
            }

            // The first byte selects the chain; an empty array throws IndexOutOfRangeException
            // here, before any key check.
            var encryptionChain = (JalrotorEncryptionChain)encryptedValue[0];
            byte[] encryptedPayload = encryptedValue.Skip(1).ToArray();
            // A value made only of the chain byte (see the empty-result case in Encrypt) reaches
            // the provider as a null payload.
            if (encryptedPayload.Length == 0)
            {
                encryptedPayload = null;
            }

            // This runs outside the try below, so a mismatched key surfaces as
            // DecryptionInvalidKeyTypeException instead of being wrapped as an invalid-key error.
            CheckForMatchingKeyType(encryptionChain, key);

            // A chain value beyond the table throws IndexOutOfRangeException here; an empty slot
            // yields null, which then fails inside the try.
            IEncryptionProvider decryptor = GetProvider(encryptionChain);
            // Every exception from the provider, including the null-result exception thrown inside
            // this try, is rethrown as DecryptionInvalidKeyException with the original as inner
            // exception.
            try
            {
                byte[] plainValue = decryptor.Decrypt(key, encryptedPayload);
                if (plainValue == null)
                {
                    throw new DecryptionInvalidKeyException(encryptionChain, "Invalid key used for decryption (result is null)");
                }
                return plainValue;
            }
            catch (Exception exception)
            {
                throw new DecryptionInvalidKeyException(encryptionChain, "Invalid key used for decryption", exception);
            }
        }

        /// <summary>
        /// Some encryption providers support decryption using the asymmetric keypair
        /// </summary>
        /// <param name="asymmetricAlgorithm"></param>
        /// <param name="encryptedValue"></param>
        /// <returns></returns>
        public byte[] DecryptWithAsymmetricAlgorithm(AsymmetricAlgorithm asymmetricAlgorithm, byte[] encryptedValue)
        {
            // Uses the same framing as Decrypt, but with no key-type check and no wrapping of
            // provider exceptions.
            if (encryptedValue == null)
            {
                return null;
            }

            var encryptionChain = (JalrotorEncryptionChain)encryptedValue[0];
            byte[] encryptedPayload = encryptedValue.Skip(1).ToArray();
            if (encryptedPayload.Length == 0)
            {
                encryptedPayload = null;
            }

            // Only providers implementing IAsymmetricEncryptionProvider qualify; any other
            // provider, or an empty slot, makes the cast yield null and ends in the
            // ArgumentException below.
            var provider = GetProvider(encryptionChain) as IAsymmetricEncryptionProvider;
            if (provider != null)
            {
                return provider.DecryptWithAsymmetricAlgorithm(asymmetricAlgorithm, encryptedPayload);
            }

            throw new ArgumentException("provider is not an asymmetric key pair");
        }

        /// <summary>
        /// File.Create truncates an existing target. The header is written before the content so
        /// that DecryptFile can read the chain back first.
        /// </summary>
        public void EncryptFile(JalrotorEncryptionChain encryptionChain, byte[] key, string plainFilePath, string encryptedFilePath)
        {
            using (FileStream plainStream = File.OpenRead(plainFilePath))
            using (FileStream encryptedStream = File.Create(encryptedFilePath))
            {
                WriteEncryptionChainToStream(encryptionChain, encryptedStream);

                IEncryptionProvider provider = GetProvider(encryptionChain);
                // File-capable providers stream from input to output; the others receive the whole
                // file in memory and their output is written in one piece.
                if (provider is IFileEncryptionProvider fileEncryptionProvider)
                {
                    fileEncryptionProvider.EncryptFile(key, plainStream, encryptedStream);
                }
                else
                {
                    byte[] plainBytes = plainStream.ToByteArray();
                    byte[] encryptedBytes = provider.Encrypt(key, plainBytes);
                    encryptedStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                }
            }
        }

        /// <summary>
        /// Wraps in-memory ciphertext in streams and reuses the stream overload, so the same header
        /// rules apply.
        /// </summary>
        public byte[] DecryptFileBytes(byte[] key, byte[] encryptedBytes)
        {
            if (encryptedBytes == null)
            {
                return null;
            }
            using (var encryptedStream = new MemoryStream(encryptedBytes))
            using (var plainStream = new MemoryStream())
            {
                DecryptFile(key, plainStream, encryptedStream);
                return plainStream.ToArray();
            }
        }

        public void DecryptFile(byte[] key, string plainFilePath, string encryptedFilePath)
        {
            // FileMode.Open needs the encrypted file to exist, while the plain file is created or
            // truncated.
            using (FileStream encryptedStream = File.Open(encryptedFilePath, FileMode.Open))
            using (FileStream plainStream = File.Create(plainFilePath))
            {
                DecryptFile(key, plainStream, encryptedStream);
            }
        }

        /// <summary>
        /// The stream must be positioned at the start of the header; the provider reads only what
        /// follows it.
        /// </summary>
        public void DecryptFile(byte[] key, Stream plainStream, Stream encryptedStream)
        {
            JalrotorEncryptionChain chain = ReadEncryptionChainFromStream(encryptedStream);
            IEncryptionProvider provider = GetProvider(chain);
            // This overload has no try/catch, so provider exceptions propagate unchanged; only a
            // null result from a provider without file support becomes
            // DecryptionInvalidKeyException.
            CheckForMatchingKeyType(chain, key);

            if (provider is IFileEncryptionProvider fileEncryptionProvider)
            {
                fileEncryptionProvider.DecryptFile(key, encryptedStream, plainStream);
            }
            else
            {
                byte[] encryptedBytes = encryptedStream.ToByteArray();
                byte[] plain = provider.Decrypt(key, encryptedBytes);
                if (plain == null)
                {
                    throw new DecryptionInvalidKeyException(chain, "Invalid key used for decryption (result is null)");
                }
                plainStream.Write(plain, 0, plain.Length);
            }
        }

        /// <summary>
        /// Setup core encryption
        /// </summary>
        public EncryptionEngine()
        {
            // The table length is the largest enum value plus one, so every defined chain is a
            // valid index even if values skip numbers; e.g. values {0,1,5} give length 6.
            var numberOfEncryptionChains = Enum.GetValues(typeof(JalrotorEncryptionChain)).Cast<int>().Max() + 1;
            _encryptors = new IEncryptionProvider[numberOfEncryptionChains];

            // Create new encryption here
            UseEncryptor(new AesGcmEncryptionProvider());
            UseEncryptor(new AesGcmWithPaddingEncryptionProvider());
            UseEncryptor(new EccEncryptionProvider());
            UseEncryptor(new PasswordEncryptionProviderV1());
            UseEncryptor(new PasswordEncryptionProviderV2());
            UseEncryptor(new PasswordEncryptionProviderV3());
            UseEncryptor(new RsaEncryptionProvider());
        }

        /// <summary>
        /// Each provider lands in the slot named by its own EncryptionChain, so a later
        /// registration for the same chain replaces the earlier one, also after construction.
        /// </summary>
        public void UseEncryptor(IEncryptionProvider encryptor)
        {
            JalrotorEncryptionChain chain = encryptor.EncryptionChain;
            _encryptors[(int)chain] = encryptor;
        }

        private JalrotorEncryptionChain ReadEncryptionChainFromStream(Stream fileStream)
        {
            // The position is saved so the single-byte header can be re-read when the four-byte
            // marker is not zero.
            long position = fileStream.Position;

            byte[] marker = new byte[4];
            fileStream.Read(marker, 0, 4);
            // Four zero bytes read as Int32 0 mark Rsa_Pbkdf2Sha1_AesCbc, matching
            // WriteEncryptionChainToStream; anything else means only the first byte is the chain.
            if (BitConverter.ToInt32(marker, 0) == 0)
            {
                return JalrotorEncryptionChain.Rsa_Pbkdf2Sha1_AesCbc;
            }

            // Rewinding needs a seekable stream; the FileStream and MemoryStream used by the
            // callers here are seekable.
            fileStream.Position = position;
            byte[] chainByte = new byte[1];
            fileStream.Read(chainByte, 0, 1);
            return (JalrotorEncryptionChain)chainByte[0];
        }

        private void WriteEncryptionChainToStream(JalrotorEncryptionChain encryptionChain, Stream fileStream)
        {
            // This chain gets a four-byte zero header instead of a chain byte, and
            // ReadEncryptionChainFromStream depends on that to tell the two header forms apart.
            if (encryptionChain == JalrotorEncryptionChain.Rsa_Pbkdf2Sha1_AesCbc)
            {
                byte[] marker = BitConverter.GetBytes(0);
                fileStream.Write(marker, 0, 4);
            }
            else
            {
                byte[] bytes = { (byte)encryptionChain };
                fileStream.Write(bytes, 0, bytes.Length);
            }
        }

        private void CheckForMatchingKeyType(JalrotorEncryptionChain expectedEncryptionChain, byte[] decryptionKey)
        {
            // A null or empty key skips the check, leaving the provider to deal with it.
            bool keyIsAvailable = decryptionKey != null && decryptionKey.Any();
            if (!keyIsAvailable)
            {
                return;
            }

            JalrotorKeyType expectedKeyType; 
            switch (expectedEncryptionChain)
            {
                case JalrotorEncryptionChain.Rsa_Pbkdf2Sha1_AesCbc:
                    expectedKeyType = JalrotorKeyType.Rsa;
                    break;
                case JalrotorEncryptionChain.Ecdh_HkdfSha256_AesGcm:
                    expectedKeyType = JalrotorKeyType.Ecc;
                    break;
                case JalrotorEncryptionChain.AesGcm:
                case JalrotorEncryptionChain.AesGcm_withPadding:
                    expectedKeyType = JalrotorKeyType.Aes;
                    break;
                case JalrotorEncryptionChain.Pbkdf2Sha1_AesCbc:
                case JalrotorEncryptionChain.Pbkdf2Sha256_AesGcm:
                case JalrotorEncryptionChain.Pbkdf2Sha256_610005Iterations_AesGcm_withPadding:
                    // we accept any non-null values as a pin code is not affecting the JalrotorKeyDetection.GetDecryptionKeyType()
                    return;
                // Any chain not listed throws when a non-empty key is given, even if a provider is
                // registered for it.
                default:
                    throw new ArgumentOutOfRangeException($"CheckForMatchingKeyType invalid expectedEncryptionChain: {expectedEncryptionChain}");
            }

            // Detection may return null for an unrecognised key; null never equals
            // expectedKeyType, so that case also throws.
            JalrotorKeyType? usedKeyType = JalrotorKeyDetection.GetDecryptionKeyType(decryptionKey);
            if (usedKeyType != expectedKeyType)
            {
                throw new DecryptionInvalidKeyTypeException(
                    usedKeyType,
                    expectedKeyType,
                    $"Decryption failed. Expected key type: {expectedKeyType}. Used key type: {usedKeyType}");
            }
        }

        private IEncryptionProvider GetProvider(JalrotorEncryptionChain encryptionChain)
        {
            // There is no bounds or null check: an out-of-range value throws
            // IndexOutOfRangeException, and an unregistered chain returns null.
            return _encryptors[(int)encryptionChain];
        }
    }
}
