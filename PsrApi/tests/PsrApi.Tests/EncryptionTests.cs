using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using PsrApi.Internals;
using PsrApi.Internals.EncryptionHelpers;
using Xunit;

namespace PsrApi.Tests
{
    public class EncryptionTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "psrapi-" + Guid.NewGuid())).FullName;
        private static readonly byte[] Clear = "Geheimer Text äöü".GetBytes();

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void PasswordEncryptionRoundTripsAndAWrongPasswordGivesNull()
        {
            byte[] cipher = PsrEncryption.EncryptWithPassword("secret".GetBytes(), Clear);
            Assert.Equal(Clear, PsrEncryption.DecryptWithPassword("secret".GetBytes(), cipher));
            // made once by EncryptWithPassword("secret", "Hello"): a fixed salt and iv make the wrong password fail every run
            byte[] stored = Convert.FromBase64String("AQEFAAWhYJuMm1EXsylbVr4dkpwGAQUABdbev/MPcJYnVb8yAw6tCCIBBQAFuROE14TBAfstCZyG1hbGaA==");
            Assert.Equal("Hello", PsrEncryption.DecryptWithPassword("secret".GetBytes(), stored).GetText());
            Assert.Null(PsrEncryption.DecryptWithPassword("wrong".GetBytes(), stored));
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2("secret".GetBytes()))
            {
                Assert.Equal(pbkdf2.Key, pbkdf2.Key);
            }
        }

        [Fact]
        public void RsaEncryptionWithEveryKeyForm()
        {
            PsrRsa rsa = new PsrRsa();
            byte[] cipher = PsrEncryption.EncryptWithPublicKey(rsa.PublicKey, Clear);
            Assert.Equal(Clear, PsrEncryption.DecryptWithPrivateKey(rsa.PrivateKey, cipher));

            PsrRsa fromBase64 = new PsrRsa { PublicKeyBase64 = rsa.PublicKeyBase64 };
            PsrRsa fromFile = new PsrRsa();
            rsa.PrivateKeyToFile(Path.Combine(_dir, "private.xml"));
            fromFile.PrivateKeyFromFile(Path.Combine(_dir, "private.xml"));
            Assert.Equal(Clear, PsrEncryption.DecryptWithPrivateKey(fromFile, PsrEncryption.EncryptWithPublicKey(fromBase64, Clear)));
            Assert.Equal(rsa.PrivateKeyBase64, new PsrRsa { PrivateKeyBase64 = rsa.PrivateKeyBase64 }.PrivateKeyBase64);
            rsa.PublicKeyToFile(Path.Combine(_dir, "public.xml"));
            fromFile.PublicKeyFromFile(Path.Combine(_dir, "public.xml"));
            Assert.Equal(rsa.PublicKey, fromFile.PublicKey);

            // the first byte tells the kind of encryption: neither decrypts the other's data
            Assert.Null(PsrEncryption.DecryptWithPassword("secret".GetBytes(), cipher));
            Assert.Null(PsrEncryption.DecryptWithPrivateKey(rsa, PsrEncryption.EncryptWithPassword("secret".GetBytes(), Clear)));
        }

#if NETFRAMEWORK
        // The code casts the certificate key to RSACryptoServiceProvider, which .NET Framework and Mono give
        [Fact]
        public void CertificateEncryptionRoundTrips()
        {
            string pfx = Path.Combine(_dir, "cert.pfx");
            Openssl($"req -x509 -newkey rsa:1024 -nodes -subj /CN=PsrApiTest -days 2 -keyout {_dir}/key.pem -out {_dir}/cert.pem");
            Openssl($"pkcs12 -export -in {_dir}/cert.pem -inkey {_dir}/key.pem -out {pfx} -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            X509Certificate2 certificate = new X509Certificate2(pfx, "test", X509KeyStorageFlags.Exportable);
            byte[] cipher = PsrEncryption.EncryptWithCertificate(new X509Certificate2(certificate.RawData), Clear);
            Assert.Equal(Clear, PsrEncryption.DecryptWithCertificate(certificate, cipher));
        }

        private static void Openssl(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = process.StandardError.ReadToEnd();
                Assert.True(process.WaitForExit(30000) && process.ExitCode == 0, error);
            }
        }
#endif

        [Fact]
        public void FileEncryptionWithPasswordAndKeys()
        {
            string clear = Path.Combine(_dir, "clear.bin"), cipher = Path.Combine(_dir, "cipher.bin"), result = Path.Combine(_dir, "result.bin");
            byte[] content = new byte[99999];
            new Random(7).NextBytes(content);
            File.WriteAllBytes(clear, content);

            PsrEncryption.EncryptFileWithPassword("secret".GetBytes(), clear, cipher);
            PsrEncryption.DecryptFileWithPassword("secret".GetBytes(), cipher, result);
            Assert.Equal(content, File.ReadAllBytes(result));

            PsrRsa rsa = new PsrRsa();
            // a password file is refused by the private key decryption
            Assert.Null(PsrEncryption.DecryptFileWithPrivateKeyToMemoryStream(rsa.PrivateKey, cipher));

            PsrEncryption.EncryptFileWithPublicKey(rsa.PublicKey, clear, cipher);
            PsrEncryption.DecryptFileWithPrivateKey(rsa.PrivateKey, cipher, result);
            Assert.Equal(content, File.ReadAllBytes(result));
            Assert.Equal(content, PsrEncryption.DecryptFileWithPrivateKeyToMemoryStream(rsa.PrivateKey, cipher).ToArray());

            // a 2048 bit key encrypts the AES key to 256 bytes
            PsrRsa rsa2048 = new PsrRsa(new RSACryptoServiceProvider(2048));
            PsrEncryption.EncryptFileWithPublicKey(rsa2048, clear, cipher);
            PsrEncryption.DecryptFileWithPrivateKey(rsa2048, cipher, result);
            Assert.Equal(content, File.ReadAllBytes(result));
            Assert.Equal(content, PsrEncryption.DecryptFileWithPrivateKeyToMemoryStream(rsa2048, cipher).ToArray());

            // encrypting over a longer file leaves none of its bytes behind
            File.WriteAllBytes(clear, Clear);
            PsrAes aes = new PsrAes(new byte[32]);
            aes.FileEncrypt(clear, cipher);
            Assert.Equal(Clear, aes.StreamDecrypt(cipher).ToArray());
        }

        [Fact]
        public void SignatureAndMd5Hash()
        {
            PsrRsa rsa = new PsrRsa();
            byte[] signature = rsa.SignData(Clear);
            PsrRsa verifier = new PsrRsa { PublicKey = rsa.PublicKey };
            Assert.True(verifier.VerifySignData(Clear, signature));
            Assert.False(verifier.VerifySignData("Geänderter Text".GetBytes(), signature));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", PsrEncryption.CalculateMd5Hash("abc"));
        }
    }
}
