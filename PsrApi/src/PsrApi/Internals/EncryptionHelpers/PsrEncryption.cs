using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PsrApi.Internals.EncryptionHelpers
{

    [Obsolete("Please use PsrApi.EncryptionManager instead")]
    public static class PsrEncryption
    {
        private static readonly byte[] Separator = new byte[] { 0x01, 0x05, 0x00, 0x05 };

        #region Methods for encrypted password storage

        /// <summary>
        /// Encrypts data with a RSA public key
        /// </summary>
        /// <param name="publicKey">The public key</param>
        /// <param name="clear">The data to be encrypted</param>
        /// <returns>The encrypted data</returns>
        public static byte[] EncryptWithPublicKey(byte[] publicKey, byte[] clear)
        {
            return EncryptWithPublicKey(new PsrRsa
            {
                PublicKey = publicKey
            }, clear);
        }

        /// <summary>
        /// Encrypts data with a RSA public key from a X509Certificate2
        /// </summary>
        /// <param name="certificate">The certificate containing the public key</param>
        /// <param name="clear">The data to be encrypted</param>
        /// <returns>The encrypted data</returns>
        public static byte[] EncryptWithCertificate(X509Certificate2 certificate, byte[] clear)
        {
            return EncryptWithPublicKey(new PsrRsa((RSACryptoServiceProvider)certificate.PublicKey.Key), clear);
        }

        /// <summary>
        /// Encrypts data with a RSA public key from a PsrRsa object
        /// </summary>
        /// <param name="rsa">The object with the public key</param>
        /// <param name="clear">The data to be encrypted</param>
        /// <returns>The encrypted data</returns>
        public static byte[] EncryptWithPublicKey(PsrRsa rsa, byte[] clear)
        {
            if (clear == null) return null;
            //generate a 32 byte key:
            byte[] aesKey = new byte[32];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(aesKey);
            }

            //Create the derived key:
            byte[] aesDerivedKey;
            byte[] salt;
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(aesKey))
            {
                aesDerivedKey = pbkdf2.Key;
                salt = pbkdf2.Salt;
            }

            //Encrypt with RSA public key
            byte[] encryptedAesKey = rsa.Encrypt(aesKey);
            PsrAes aes = new PsrAes(aesDerivedKey);
            //Encrypt data with AES
            byte[] cipherMessage = aes.Encrypt(clear);
            byte[] iv = aes.Iv;
            return PsrStringExtensions.BytesConcat(new[]
            {
                // first byte: 1 if password encryption, 0 if rsa
                new byte[] { 0x00 },
                Separator,
                salt,
                Separator,
                encryptedAesKey,
                Separator,
                iv,
                Separator,
                cipherMessage
            });
        }

        /// <summary>
        /// Encrypts data with a password
        /// </summary>
        /// <param name="password">the password</param>
        /// <param name="clear">data to be encrypted</param>
        /// <returns>encrypted data</returns>
        public static byte[] EncryptWithPassword(byte[] password, byte[] clear)
        {
            if (clear == null) return null;
            //Create the derived key:
            byte[] aesDerivedKey;
            byte[] salt;
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(password))
            {
                aesDerivedKey = pbkdf2.Key;
                salt = pbkdf2.Salt;
            }
            //Encrypt data with AES
            PsrAes aes = new PsrAes(aesDerivedKey);
            byte[] cipherMessage = aes.Encrypt(clear);
            byte[] iv = aes.Iv;
            return PsrStringExtensions.BytesConcat(new[]
            {
                // first byte: 1 if password encryption, 0 if rsa
                new byte[] { 0x01 },
                Separator,
                salt,
                Separator,
                iv,
                Separator,
                cipherMessage
            });
        }

        /// <summary>
        /// Encrypts a file with a RSA public key
        /// </summary>
        /// <param name="publicKey">public key as base64 encoded Xml</param>
        /// <param name="clearFileName">data to be encrypted</param>
        /// <param name="cipherFileName">encrypted file</param>
        public static void EncryptFileWithPublicKey(byte[] publicKey, string clearFileName, string cipherFileName)
        {
            EncryptFileWithPublicKey(new PsrRsa
            {
                PublicKey = publicKey
            }, clearFileName, cipherFileName);
        }

        /// <summary>
        /// Encrypts a file with a RSA public key
        /// </summary>
        /// <param name="rsa">The object with the public key</param>
        /// <param name="clearFileName">data to be encrypted</param>
        /// <param name="cipherFileName">encrypted file</param>
        public static void EncryptFileWithPublicKey(PsrRsa rsa, string clearFileName, string cipherFileName)
        {
            if (!File.Exists(clearFileName)) return;
            if (File.Exists(cipherFileName)) File.Delete(cipherFileName);
            //generate a 32 byte key:
            byte[] aesKey = new byte[32];
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(aesKey);
            }

            //Create the derived key:
            byte[] aesDerivedKey;
            byte[] salt;
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(aesKey))
            {
                aesDerivedKey = pbkdf2.Key;
                salt = pbkdf2.Salt;
            }

            //Encrypt with RSA public key
            byte[] encryptedAesKey = rsa.Encrypt(aesKey);
            PsrAes aes = new PsrAes(aesDerivedKey);
            byte[] iv = aes.Iv;
            //Encrypt data with AES
            using (FileStream fs = File.OpenWrite(cipherFileName))
            {
                fs.Write(BitConverter.GetBytes(0), 0, 4);
                fs.Write(salt, 0, 16);
                // RSA Padding makes the cipher as long as the key: 128 bytes for a 1024 bit key
                fs.Write(encryptedAesKey, 0, rsa.KeySize / 8);
                fs.Write(iv, 0, 16);
            }
            aes.FileEncrypt(clearFileName, cipherFileName, 36 + rsa.KeySize / 8);
        }

        /// <summary>
        /// Encrypts a file with a password
        /// </summary>
        /// <param name="password">the password</param>
        /// <param name="clearFileName">data to be encrypted</param>
        /// <param name="cipherFileName">encrypted file</param>
        public static void EncryptFileWithPassword(byte[] password, string clearFileName, string cipherFileName)
        {
            if (!File.Exists(clearFileName)) return;
            if (File.Exists(cipherFileName)) File.Delete(cipherFileName);

            //Create the derived key:
            byte[] aesDerivedKey;
            byte[] salt;
            using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(password))
            {
                aesDerivedKey = pbkdf2.Key;
                salt = pbkdf2.Salt;
            }

            PsrAes aes = new PsrAes(aesDerivedKey);
            byte[] iv = aes.Iv;
            //Encrypt data with AES
            using (FileStream fs = File.OpenWrite(cipherFileName))
            {
                fs.Write(BitConverter.GetBytes(1), 0, 4);
                fs.Write(salt, 0, 16);
                fs.Write(iv, 0, 16);
            }
            aes.FileEncrypt(clearFileName, cipherFileName, 36);
        }
        

        /// <summary>
        /// Decrypts data according to the PsrEncoding protocol
        /// </summary>
        /// <param name="privateKey">private key as base64 encoded Xml</param>
        /// <param name="cipher">data to be decrypted</param>
        public static byte[] DecryptWithPrivateKey(byte[] privateKey, byte[] cipher)
        {
            return DecryptWithPrivateKey(new PsrRsa
            {
                PrivateKey = privateKey
            }, cipher);
        }

        /// <summary>
        /// Decrypts data with a RSA private key from a X509Certificate2
        /// </summary>
        /// <param name="certificate">The certificate containing the private key</param>
        /// <param name="cipher">The data to be decrypted</param>
        /// <returns>The decrypted data</returns>
        public static byte[] DecryptWithCertificate(X509Certificate2 certificate, byte[] cipher)
        {
            return DecryptWithPrivateKey(new PsrRsa((RSACryptoServiceProvider)certificate.PrivateKey), cipher);
        }

        /// <summary>
        /// Decrypts data according to the PsrEncoding protocol with a specified PsrRsa object
        /// </summary>
        /// <param name="rsa">The object with the private key</param>
        /// <param name="cipher">data to be decrypted</param>
        public static byte[] DecryptWithPrivateKey(PsrRsa rsa, byte[] cipher)
        {
            byte[][] bytes = cipher.BytesSeparate(Separator);
            if (bytes.Length < 5) return null;
            if (bytes[0][0] == 0x00)
            {
                byte[] aesKey = rsa.Decrypt(bytes[2]);
                byte[] salt = bytes[1];
                byte[] aesDerivedKey;
                using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(aesKey, salt))
                {
                    aesDerivedKey = pbkdf2.Key;
                }
                byte[] iv = bytes[3];
                PsrAes aes = new PsrAes(aesDerivedKey, iv);
                return aes.Decrypt(bytes[4]);
            }
            return null;
        }

        /// <summary>
        /// Decrypts a file according to the PsrEncoding protocol
        /// </summary>
        /// <param name="privateKey">private key as base64 encoded Xml</param>
        /// <param name="cipherFileName">data to be decrypted</param>
        /// <param name="clearFileName">decrypted file</param>
        public static void DecryptFileWithPrivateKey(byte[] privateKey, string cipherFileName, string clearFileName)
        {
            DecryptFileWithPrivateKey(new PsrRsa
            {
                PrivateKey = privateKey
            }, cipherFileName, clearFileName);
        }

        /// <summary>
        /// Decrypts a file according to the PsrEncoding protocol
        /// </summary>
        /// <param name="privateKey">private key as base64 encoded Xml</param>
        /// <param name="cipherFileName">data to be decrypted</param>
        public static MemoryStream DecryptFileWithPrivateKeyToMemoryStream(byte[] privateKey, string cipherFileName)
        {
            return DecryptFileWithPrivateKeyToMemoryStream(new PsrRsa
            {
                PrivateKey = privateKey
            }, cipherFileName);
        }

        /// <summary>
        /// Decrypts a file according to the PsrEncoding protocol
        /// </summary>
        /// <param name="rsa">The object with the private key</param>
        /// <param name="cipherFileName">data to be decrypted</param>
        public static MemoryStream DecryptFileWithPrivateKeyToMemoryStream(PsrRsa rsa, string cipherFileName)
        {
            if (!File.Exists(cipherFileName)) return null;
            using (FileStream cipherStream = File.OpenRead(cipherFileName))
            {
                byte[] first = new byte[4]; // protocol version int
                cipherStream.Read(first, 0, 4);
                if (BitConverter.ToInt32(first, 0) != 0) return null;
                byte[] salt = new byte[16]; // salt for key derivation
                cipherStream.Read(salt, 0, 16);
                byte[] encryptedAesKey = new byte[rsa.KeySize / 8]; // RSA Padding makes it as long as the key
                cipherStream.Read(encryptedAesKey, 0, encryptedAesKey.Length);
                byte[] aesKey = rsa.Decrypt(encryptedAesKey);
                byte[] iv = new byte[16];
                cipherStream.Read(iv, 0, 16);
                byte[] aesDerivedKey;
                using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(aesKey, salt))
                {
                    aesDerivedKey = pbkdf2.Key;
                }
                PsrAes aes = new PsrAes(aesDerivedKey, iv);
                return aes.StreamDecrypt(cipherFileName, 36 + encryptedAesKey.Length);
            }
        }

        /// <summary>
        /// Decrypts a file according to the PsrEncoding protocol
        /// </summary>
        /// <param name="rsa">The object with the private key</param>
        /// <param name="cipherFileName">data to be decrypted</param>
        /// <param name="clearFileName">decrypted file</param>
        public static void DecryptFileWithPrivateKey(PsrRsa rsa, string cipherFileName, string clearFileName)
        {
            if (!File.Exists(cipherFileName)) return;
            if (File.Exists(clearFileName)) File.Delete(clearFileName);
            using (FileStream cipherStream = File.OpenRead(cipherFileName))
            {
                byte[] first = new byte[4]; // protocol version int
                cipherStream.Read(first, 0, 4);
                if (BitConverter.ToInt32(first, 0) != 0) return;
                byte[] salt = new byte[16]; // salt for key derivation
                cipherStream.Read(salt, 0, 16);
                byte[] encryptedAesKey = new byte[rsa.KeySize / 8]; // RSA Padding makes it as long as the key
                cipherStream.Read(encryptedAesKey, 0, encryptedAesKey.Length);
                byte[] aesKey = rsa.Decrypt(encryptedAesKey);
                byte[] iv = new byte[16];
                cipherStream.Read(iv, 0, 16);
                byte[] aesDerivedKey;
                using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(aesKey, salt))
                {
                    aesDerivedKey = pbkdf2.Key;
                }
                PsrAes aes = new PsrAes(aesDerivedKey, iv);
                aes.FileDecrypt(cipherFileName, clearFileName, 36 + encryptedAesKey.Length);
            }
        }

        /// <summary>
        /// Decrypts data according to the PsrEncoding protocol
        /// </summary>
        /// <param name="password">the password</param>
        /// <param name="cipher">data to be decrypted</param>
        public static byte[] DecryptWithPassword(byte[] password, byte[] cipher)
        {
            byte[][] bytes = cipher.BytesSeparate(Separator);
            if (bytes[0][0] == 0x01)
            {
                byte[] salt = bytes[1];
                byte[] aesDerivedKey;
                using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(password, salt))
                {
                    aesDerivedKey = pbkdf2.Key;
                }
                byte[] iv = bytes[2];
                PsrAes aes = new PsrAes(aesDerivedKey, iv);
                return aes.Decrypt(bytes[3]);
            }
            return null;
        }

        /// <summary>
        /// Decrypts a file according to the PsrEncoding protocol
        /// </summary>
        /// <param name="password">the password</param>
        /// <param name="cipherFileName">data to be decrypted</param>
        /// <param name="clearFileName">decrypted file</param>
        public static void DecryptFileWithPassword(byte[] password, string cipherFileName, string clearFileName)
        {
            if (!File.Exists(cipherFileName)) return;
            if (File.Exists(clearFileName)) File.Delete(clearFileName);
            using (FileStream cipherStream = File.OpenRead(cipherFileName))
            {
                byte[] first = new byte[4]; // protocol version int
                cipherStream.Read(first, 0, 4);
                if (BitConverter.ToInt32(first, 0) != 1) return;
                byte[] salt = new byte[16]; // salt for key derivation
                cipherStream.Read(salt, 0, 16);
                byte[] iv = new byte[16];
                cipherStream.Read(iv, 0, 16);
                byte[] aesDerivedKey;
                using (PsrPbkdf2 pbkdf2 = new PsrPbkdf2(password, salt))
                {
                    aesDerivedKey = pbkdf2.Key;
                }
                PsrAes aes = new PsrAes(aesDerivedKey, iv);
                aes.FileDecrypt(cipherFileName, clearFileName, 36);
            }
        }


        /// <summary>
        /// Calculates the MD5-Hash for an input string
        /// </summary>
        /// <param name="clear">String to perform the hash</param>
        /// <returns>Hash value of the input string</returns>
        public static string CalculateMd5Hash(string clear)
        {
            MD5 md5 = MD5.Create();
            byte[] inputBytes = clear.GetBytes();
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            foreach (var hashByte in hash)
            {
                sb.Append(hashByte.ToString("X2"));
            }

            return sb.ToString().ToLower();
        }

        #endregion
    }
}
