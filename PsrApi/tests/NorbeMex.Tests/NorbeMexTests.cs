/*
 * Exercises the NorbeMex encryption engine, signature engine and serializer, and checks that the
 * engine's output and PsrEncryption's can each be read by the other. Each test instance gets a
 * fresh temp directory (removed in Dispose), a random 32-byte AES key, and a new RSA provider
 * wrapped in PsrRsa. ECC keys are generated with BouncyCastle on the serializer's domain
 * parameters and passed around in the serializer's byte form. The engine test looks up a key pair
 * for every chain enum value, so a chain added without a dictionary entry makes the lookup throw
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using NorbeMex.AsymmetricEncryption;
using NorbeMex.Exceptions;
using NorbeMex.MessagePackFormatters;
using NorbeMex.Utils;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using PsrApi.Internals.EncryptionHelpers;
using Xunit;
using static NorbeMex.JalrotorEncryptionChain;

namespace NorbeMex.Tests
{
    public class NorbeMexTests : IDisposable
    {
        /// <summary>
        /// A GUID makes the directory name unique per instance, and xUnit creates a new instance
        /// for each test, so tests do not share files.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norbemex-" + Guid.NewGuid())).FullName;
        /// <summary>
        /// Contains multi-byte UTF-8 characters, so the round trips also cover non-ASCII text.
        /// </summary>
        private static readonly byte[] Clear = Encoding.UTF8.GetBytes("Geheimer Text äöü");
        private static readonly byte[] Password = Encoding.UTF8.GetBytes("1234");
        /// <summary>
        /// Filled with random bytes in the constructor; 32 bytes is the AES-256 key length.
        /// </summary>
        private readonly byte[] _aes = new byte[32];
        private readonly RSACryptoServiceProvider _csp = new RSACryptoServiceProvider();
        private readonly PsrRsa _rsa;
        private readonly EncryptionEngine _engine = new EncryptionEngine();

        public NorbeMexTests()
        {
            new Random().NextBytes(_aes);
            // _rsa wraps the same provider object, so _csp can decrypt data encrypted to
            // _rsa.PublicKey, which DecryptWithAsymmetricAlgorithm relies on below.
            _rsa = new PsrRsa(_csp);
        }

        /// <summary>
        /// Deletes recursively, taking the plain, cipher and result files with it.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Generates the key pair on EncryptionSerializer's curve, whose bytes the serializer test
        /// matches against .NET nistP521 parameters.
        /// </summary>
        private static AsymmetricCipherKeyPair NewEccKeyPair()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(EncryptionSerializer.DomainParameters(), new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// Gives both keys in the byte form that the engine and the signature engine take.
        /// PrivateKeyToBytes is given the public key along with the private one.
        /// </summary>
        private static (byte[] Private, byte[] Public) NewEccKey()
        {
            AsymmetricCipherKeyPair pair = NewEccKeyPair();
            var publicKey = (ECPublicKeyParameters)pair.Public;
            return (EncryptionSerializer.PrivateKeyToBytes((ECPrivateKeyParameters)pair.Private, publicKey), EncryptionSerializer.PublicKeyToBytes(publicKey));
        }

        [Fact]
        public void EngineEncryptsAndDecryptsWithEveryChainAndChecksTheKey()
        {
            var ecc = NewEccKey();
            // For each chain, the first key encrypts and the second decrypts. Asymmetric chains
            // use the public and private key; symmetric ones use the same bytes twice.
            var keys = new Dictionary<JalrotorEncryptionChain, (byte[] Encrypt, byte[] Decrypt)>
            {
                [Rsa_Pbkdf2Sha1_AesCbc] = (_rsa.PublicKey, _rsa.PrivateKey),
                [Pbkdf2Sha1_AesCbc] = (Password, Password),
                [JalrotorEncryptionChain.AesGcm] = (_aes, _aes),
                [AesGcm_withPadding] = (_aes, _aes),
                [Ecdh_HkdfSha256_AesGcm] = (ecc.Public, ecc.Private),
                [Pbkdf2Sha256_AesGcm] = (Password, Password),
                [Pbkdf2Sha256_610005Iterations_AesGcm_withPadding] = (Password, Password),
            };
            foreach (JalrotorEncryptionChain chain in Enum.GetValues(typeof(JalrotorEncryptionChain)))
            {
                byte[] cipher = _engine.Encrypt(chain, keys[chain].Encrypt, Clear);
                // The first cipher byte is the chain's enum value. Decrypt is given only the key
                // and the cipher, never the chain.
                Assert.Equal((byte)chain, cipher[0]);
                Assert.Equal(Clear, _engine.Decrypt(keys[chain].Decrypt, cipher));
            }
            // The RSA chain can also be decrypted with the provider object itself instead of the
            // private key bytes.
            Assert.Equal(Clear, _engine.DecryptWithAsymmetricAlgorithm(_csp, _engine.Encrypt(Rsa_Pbkdf2Sha1_AesCbc, _rsa.PublicKey, Clear)));
            // the padded chain hides the exact length
            Assert.Equal(_engine.Encrypt(AesGcm_withPadding, _aes, new byte[1]).Length, _engine.Encrypt(AesGcm_withPadding, _aes, new byte[15]).Length);

            // A single AES-GCM cipher that the key checks below reuse.
            byte[] aesCipher = _engine.Encrypt(JalrotorEncryptionChain.AesGcm, _aes, Clear);
            // A key of the wrong kind for the cipher's chain gives
            // DecryptionInvalidKeyTypeException. A key of the right kind that was not used to
            // encrypt (a different 32-byte key, or a freshly generated ECC key) gives
            // DecryptionInvalidKeyException.
            Assert.Throws<DecryptionInvalidKeyTypeException>(() => _engine.Decrypt(_rsa.PrivateKey, aesCipher));
            Assert.Throws<DecryptionInvalidKeyTypeException>(() => _engine.Decrypt(_aes, _engine.Encrypt(Ecdh_HkdfSha256_AesGcm, ecc.Public, Clear)));
            Assert.Throws<DecryptionInvalidKeyException>(() => _engine.Decrypt(new byte[32], aesCipher));
            Assert.Throws<DecryptionInvalidKeyException>(() => _engine.Decrypt(NewEccKey().Private, _engine.Encrypt(Ecdh_HkdfSha256_AesGcm, ecc.Public, Clear)));
            // Null input comes back as null in both directions instead of throwing.
            Assert.Null(_engine.Encrypt(JalrotorEncryptionChain.AesGcm, _aes, null));
            Assert.Null(_engine.Decrypt(_aes, null));

            // PsrEncryption's byte arrays both ways
            Assert.Equal(Clear, _engine.Decrypt(_rsa.PrivateKey, PsrEncryption.EncryptWithPublicKey(_rsa.PublicKey, Clear)));
            // PsrEncryption's RSA format matches the Rsa_Pbkdf2Sha1_AesCbc chain, and its password
            // format matches Pbkdf2Sha1_AesCbc. Each side decrypts the other's output, so the two
            // must stay byte-compatible.
            Assert.Equal(Clear, PsrEncryption.DecryptWithPrivateKey(_rsa.PrivateKey, _engine.Encrypt(Rsa_Pbkdf2Sha1_AesCbc, _rsa.PublicKey, Clear)));
            Assert.Equal(Clear, _engine.Decrypt(Password, PsrEncryption.EncryptWithPassword(Password, Clear)));
            Assert.Equal(Clear, PsrEncryption.DecryptWithPassword(Password, _engine.Encrypt(Pbkdf2Sha1_AesCbc, Password, Clear)));
        }

        [Fact]
        public void EngineFilesAndPsrEncryptionLegacyFiles()
        {
            string plain = Path.Combine(_dir, "plain"), cipher = Path.Combine(_dir, "cipher"), result = Path.Combine(_dir, "result");
            byte[] content = new byte[99999];
            // Seed 7 gives the same 99999 bytes on every run.
            new Random(7).NextBytes(content);
            File.WriteAllBytes(plain, content);

            // a stream provider, then a byte provider whose shorter files overwrite the longer ones
            foreach (var (chain, encryptKey, decryptKey) in new[] { (Rsa_Pbkdf2Sha1_AesCbc, _rsa.PublicKey, _rsa.PrivateKey), (JalrotorEncryptionChain.AesGcm, _aes, _aes) })
            {
                _engine.EncryptFile(chain, encryptKey, plain, cipher);
                // The engine's DecryptFile takes the output path before the input path, the
                // reverse of EncryptFile's order.
                _engine.DecryptFile(decryptKey, result, cipher);
                Assert.Equal(content, File.ReadAllBytes(result));
                // DecryptFileBytes reads the same cipher from memory and must give the same
                // content as the file route.
                Assert.Equal(content, _engine.DecryptFileBytes(decryptKey, File.ReadAllBytes(cipher)));
            }

            // PsrEncryption's files both ways; a shorter plain file overwrites the longer result
            File.WriteAllBytes(plain, Clear);
            PsrEncryption.EncryptFileWithPublicKey(_rsa.PublicKey, plain, cipher);
            _engine.DecryptFile(_rsa.PrivateKey, result, cipher);
            Assert.Equal(Clear, File.ReadAllBytes(result));
            PsrEncryption.EncryptFileWithPassword(Password, plain, cipher);
            Assert.Equal(Clear, _engine.DecryptFileBytes(Password, File.ReadAllBytes(cipher)));
            _engine.EncryptFile(Pbkdf2Sha1_AesCbc, Password, plain, cipher);
            // PsrEncryption's file decryption takes the input path first and the output path
            // second, unlike the engine's DecryptFile.
            PsrEncryption.DecryptFileWithPassword(Password, cipher, result);
            Assert.Equal(Clear, File.ReadAllBytes(result));
            _engine.EncryptFile(Rsa_Pbkdf2Sha1_AesCbc, _rsa.PublicKey, plain, cipher);
            Assert.Equal(Clear, PsrEncryption.DecryptFileWithPrivateKeyToMemoryStream(_rsa.PrivateKey, cipher).ToArray());
            // with a 2048 bit key the encrypted AES key is 256 bytes
            PsrRsa rsa2048 = new PsrRsa(new RSACryptoServiceProvider(2048));
            // PsrEncryption takes the PsrRsa object itself here, while the engine takes its
            // PrivateKey bytes.
            PsrEncryption.EncryptFileWithPublicKey(rsa2048, plain, cipher);
            _engine.DecryptFile(rsa2048.PrivateKey, result, cipher);
            Assert.Equal(Clear, File.ReadAllBytes(result));
        }

        [Fact]
        public void SignatureEngineSignsAndVerifiesWithEccAndRsa()
        {
            var engine = new SignatureEngine();
            var ecc = NewEccKey();
            // Cloned so the shared Clear array stays unchanged; flipping the low bit of the first
            // byte gives data that differs by one bit.
            byte[] changed = (byte[])Clear.Clone();
            changed[0] ^= 1;
            foreach (var (algorithm, privateKey, publicKey) in new[] { (JalrotorAsymmetricEncryptionAlgorithm.Ecc, ecc.Private, ecc.Public), (JalrotorAsymmetricEncryptionAlgorithm.Rsa, _rsa.PrivateKey, _rsa.PublicKey) })
            {
                // Both algorithms take key bytes. The signature must verify over Clear and fail
                // over the one-bit change.
                byte[] signature = engine.SignData(algorithm, privateKey, Clear);
                Assert.True(engine.VerifyData(algorithm, publicKey, Clear, signature));
                Assert.False(engine.VerifyData(algorithm, publicKey, changed, signature));
            }
        }

        [Fact]
        public void SerializerTurnsEccKeysAndKeyRecordsIntoBytesAndBack()
        {
            AsymmetricCipherKeyPair pair = NewEccKeyPair();
            var privateKey = (ECPrivateKeyParameters)pair.Private;
            var publicKey = (ECPublicKeyParameters)pair.Public;
            byte[] privateBytes = EncryptionSerializer.PrivateKeyToBytes(privateKey, publicKey);
            byte[] publicBytes = EncryptionSerializer.PublicKeyToBytes(publicKey);
            // Round trip: the private scalar D and the public point Q come back equal.
            Assert.Equal(privateKey.D, EncryptionSerializer.BytesToPrivateKey(privateBytes).D);
            Assert.Equal(publicKey.Q, EncryptionSerializer.BytesToPublicKey(publicBytes).Q);

            // the same key as .NET parameters gives the same bytes
            var q = publicKey.Q.Normalize();
            // D is padded to 66 bytes, the length of a P-521 scalar (521 bits round up to 66
            // bytes), so the .NET parameters describe exactly the BouncyCastle key.
            var parameters = new ECParameters
            {
                Curve = ECCurve.NamedCurves.nistP521,
                D = BigIntegers.AsUnsignedByteArray(66, privateKey.D),
                Q = new System.Security.Cryptography.ECPoint { X = q.AffineXCoord.GetEncoded(), Y = q.AffineYCoord.GetEncoded() },
            };
            Assert.Equal(privateBytes, EncryptionSerializer.PrivateKeyToBytes(parameters));
            Assert.Equal(publicBytes, EncryptionSerializer.PublicKeyToBytes(parameters));

            // The byte forms also deserialize as EccPrivateKey and EccPublicKey records whose
            // coordinates equal the .NET ones. A private-key record carries its public key as
            // well, as right.PrivateKey.PublicKey.X shows.
            EccPrivateKey eccPrivateKey = EncryptionSerializer.Deserialize<EccPrivateKey>(privateBytes);
            Assert.Equal(parameters.Q.Y, EncryptionSerializer.Deserialize<EccPublicKey>(publicBytes).Y);
            // Each right-key record must survive Serialize followed by Deserialize with its key
            // material unchanged.
            var right = EncryptionSerializer.Deserialize<AsymmetricEccRightKey>(EncryptionSerializer.Serialize(new AsymmetricEccRightKey { PrivateKey = eccPrivateKey }));
            Assert.Equal(eccPrivateKey.D, right.PrivateKey.D);
            Assert.Equal(parameters.Q.X, right.PrivateKey.PublicKey.X);
            Assert.Equal(_aes, EncryptionSerializer.Deserialize<SymmetricAesRightKey>(EncryptionSerializer.Serialize(new SymmetricAesRightKey { Key = _aes })).Key);
            Assert.Equal(Password, EncryptionSerializer.Deserialize<SymmetricPasswordRightKey>(EncryptionSerializer.Serialize(new SymmetricPasswordRightKey { Password = Password })).Password);
        }
    }
}
