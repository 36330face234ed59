using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace PsrApi.Internals.EncryptionHelpers
{
    /// <summary>
    /// Abstraction of a RSACryptoServiceProvider
    /// </summary>
    public class PsrRsa
    {
        private readonly RSACryptoServiceProvider _rsaProvider;

        public PsrRsa()
        {
            _rsaProvider = new RSACryptoServiceProvider();
        }

        public PsrRsa(RSACryptoServiceProvider provider)
        {
            _rsaProvider = provider;
        }

        /// <summary>
        /// Private Key as base64 encoded Xml
        /// </summary>
        public byte[] PrivateKey
        {
            get
            {
               return System.Convert.ToBase64String(RSAKeyExtensions.ToXmlString(_rsaProvider, true).GetBytes()).GetBytes();
            }

            set
            {
                RSAKeyExtensions.FromXmlString(_rsaProvider, RepairPrivateKeyIfNecessary(System.Convert.FromBase64String(value.GetText()).GetText()));
            }
        }

        /// <summary>
        /// Private Key as base64 encoded string
        /// </summary>
        public string PrivateKeyBase64
        {
            get => System.Convert.ToBase64String(PrivateKey);

            set => PrivateKey = System.Convert.FromBase64String(value);
        }

        /// <summary>
        /// Public Key as base64 encoded Xml
        /// </summary>
        public byte[] PublicKey
        {
            get
            {
                return System.Convert.ToBase64String(RSAKeyExtensions.ToXmlString(_rsaProvider, false).GetBytes()).GetBytes();
            }

            set
            {
                RSAKeyExtensions.FromXmlString(_rsaProvider, System.Convert.FromBase64String(value.GetText()).GetText());
            }
        }

        /// <summary>
        /// Public Key as base64 encoded string
        /// </summary>
        public string PublicKeyBase64
        {
         
            get => System.Convert.ToBase64String(PublicKey);

            set => PublicKey = System.Convert.FromBase64String(value);
        }

        /// <summary>
        /// Size of the key in bits
        /// </summary>
        public int KeySize => _rsaProvider.KeySize;

        /// <summary>
        /// Writes the public key to a Xml file
        /// </summary>
        /// <param name="file">Path of the public key file</param>
        public void PublicKeyToFile(string file)
        {
            StreamWriter sw = new StreamWriter(file);
            sw.Write(System.Convert.FromBase64String(PublicKey.GetText()).GetText());
            sw.Close();
        }

        /// <summary>
        /// Reads a public key from a Xml file
        /// </summary>
        /// <param name="file">Path of the public key file</param>
        public void PublicKeyFromFile(string file)
        {
            StreamReader sr = new StreamReader(file);
            string key = sr.ReadToEnd();
            sr.Close();
            RSAKeyExtensions.FromXmlString(_rsaProvider, key);
        }

        /// <summary>
        /// Writes the private key to a Xml file
        /// </summary>
        /// <param name="file">Path of the private key file</param>
        public void PrivateKeyToFile(string file)
        {
            StreamWriter sw = new StreamWriter(file);
            sw.Write(System.Convert.FromBase64String(PrivateKey.GetText()).GetText());
            sw.Close();
        }
        /// <summary>
        /// Reads a private key from a Xml file
        /// </summary>
        /// <param name="file">Path of the private key file</param>
        public void PrivateKeyFromFile(string file)
        {
            StreamReader sr = new StreamReader(file);
            string key = sr.ReadToEnd();
            sr.Close();
            RSAKeyExtensions.FromXmlString(_rsaProvider, key);
        }

        /// <summary>
        /// Encrypts a message with a public RSA key
        /// </summary>
        /// <param name="clear">Message to encrypt</param>
        /// <returns>The chiphered message</returns>
        public byte[] Encrypt(byte[] clear)
        {
            try
            {
                return _rsaProvider.Encrypt(clear, false);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Decrypts a message with a private RSA key
        /// </summary>
        /// <param name="cipher">Cihpered message</param>
        /// <returns>The clear message</returns>
        public byte[] Decrypt(byte[] cipher)
        {
            try
            {
                return _rsaProvider.Decrypt(cipher, false);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Signs a message with a private RSA key
        /// </summary>
        /// <param name="message">Message to sign</param>
        /// <returns>The signed message</returns>
        public byte[] SignData(byte[] message)
        {
            try
            {
                return _rsaProvider.SignData(message, CryptoConfig.MapNameToOID("SHA512"));
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// Verifies a message with signature with a public RSA key
        /// </summary>
        /// <param name="message">Message to verify</param>
        /// <param name="signedMessage">Signature of the message</param>
        /// <returns>true if the message has a valid signature, else false</returns>
        public bool VerifySignData(byte[] message, byte[] signedMessage)
        {
            try
            {
                return _rsaProvider.VerifyData(message, CryptoConfig.MapNameToOID("SHA512"), signedMessage);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to change the privateKeyXml if necessary according to https://github.com/dotnet/runtime/pull/3069
        /// and https://github.com/dotnet/runtime/issues/44745 to be loaded without an exception.
        /// </summary>
        /// <param name="privateKeyXml">The privateKeyXml.</param>
        /// <returns>Either the fixed privateKeyXml or the privateKeyXml itself.</returns>
        private static string RepairPrivateKeyIfNecessary(string privateKeyXml)
        {
            try
            {
                var xDocument = XDocument.Parse(privateKeyXml);
                var rsaKeyValueElement = xDocument.Root;
                var isElementUpdated = RepairPrivateKeyParameterIfNecessary(rsaKeyValueElement?.Element("DP"))
                    | RepairPrivateKeyParameterIfNecessary(rsaKeyValueElement?.Element("DQ"))
                    | RepairPrivateKeyParameterIfNecessary(rsaKeyValueElement?.Element("InverseQ"))
                    | RepairPrivateKeyParameterIfNecessary(rsaKeyValueElement?.Element("D"));

                if (isElementUpdated)
                    privateKeyXml = xDocument.ToString();
            }
            catch (Exception)
            {
                // we don't care about any exception
            }

            return privateKeyXml;
        }

        /// <summary>
        /// Repairs a Base64 private key parameter by preceding it with zeros if necessary.
        /// </summary>
        /// <param name="parameter">The parameter to change.</param>
        /// <returns>True if the parameter was changed, otherwise false.</returns>
        private static bool RepairPrivateKeyParameterIfNecessary(XElement parameter)
        {
            if (parameter != null)
            {
                var parameterBytes = Convert.FromBase64String(parameter.Value);
                if (NecessaryPaddingByteCount(parameterBytes) != 0)
                {
                    parameter.Value = Convert.ToBase64String(PrependZeros(parameterBytes));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the necessary padding byte count for a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The necessary padding byte count for a value.</returns>
        private static int NecessaryPaddingByteCount(byte[] value) => (8 - value.Length % 8) % 8;

        /// <summary>
        /// Prepends zeros to a value.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns>The value prepended with zeros.</returns>
        private static byte[] PrependZeros(byte[] val)
        {
            var count = NecessaryPaddingByteCount(val);
            var zeroedVal = val;
            if (count > 0)
            {
                zeroedVal = new byte[val.Length + count];
                Array.Copy(val, 0, zeroedVal, count, val.Length);
            }

            return zeroedVal;
        }
    }
}
