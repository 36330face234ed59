/*
 * Converts RSA keys to and from the RSAKeyValue XML layout, with each numeric field
 * Base64-encoded. FromXmlString gathers the child elements into one RSAParameters and imports it
 * in a single call. ToXmlString exports the parameters and writes all eight elements in a fixed
 * order, leaving the private ones empty when they are not included.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

namespace PsrApi.Internals.EncryptionHelpers
{
    /// <summary>
    /// Converts RSA key representation from and to Xml
    /// </summary>
    internal static class RSAKeyExtensions
    {
        #region From Xml String

        /// <summary>
        /// LoadXml throws on malformed XML, and a root other than RSAKeyValue raises a plain
        /// Exception. Child elements are matched by name: unknown ones are ignored, a repeated one
        /// keeps its last value, and a missing or empty one leaves its field null.
        /// </summary>
        public static void FromXmlString(this RSA rsa, string xmlString)
        {
            RSAParameters parameters = new RSAParameters();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlString);

            if (xmlDoc.DocumentElement != null && xmlDoc.DocumentElement.Name.Equals("RSAKeyValue"))
            {
                foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "Modulus":
                            // Convert.FromBase64String throws a FormatException on text that is
                            // not valid Base64.
                            parameters.Modulus = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "Exponent":
                            parameters.Exponent = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "P":
                            parameters.P = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "Q":
                            parameters.Q = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "DP":
                            parameters.DP = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "DQ":
                            parameters.DQ = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "InverseQ":
                            parameters.InverseQ = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                        case "D":
                            parameters.D = (string.IsNullOrEmpty(node.InnerText)
                                ? null
                                : Convert.FromBase64String(node.InnerText));
                            break;
                    }
                }
            }
            else
            {
                throw new Exception("Invalid XML RSA key.");
            }

            // Runs only after every child has been read, so the key is replaced in one step;
            // ImportParameters decides whether the collected set is usable, e.g. a public-only key
            // with just Modulus and Exponent.
            rsa.ImportParameters(parameters);
        }

        #endregion

        #region To Xml String

        public static string ToXmlString(this RSA rsa, bool includePrivateParameters)
        {
            // With false, the private fields come back null.
            RSAParameters parameters = rsa.ExportParameters(includePrivateParameters);

            // string.Format renders a null argument as empty text, so a public-only export
            // contains "<P></P>" and similar elements, which FromXmlString reads back as null.
            return string.Format("<RSAKeyValue><Modulus>{0}</Modulus><Exponent>{1}</Exponent><P>{2}</P><Q>{3}</Q><DP>{4}</DP><DQ>{5}</DQ><InverseQ>{6}</InverseQ><D>{7}</D></RSAKeyValue>",
                  parameters.Modulus != null ? Convert.ToBase64String(parameters.Modulus) : null,
                  parameters.Exponent != null ? Convert.ToBase64String(parameters.Exponent) : null,
                  parameters.P != null ? Convert.ToBase64String(parameters.P) : null,
                  parameters.Q != null ? Convert.ToBase64String(parameters.Q) : null,
                  parameters.DP != null ? Convert.ToBase64String(parameters.DP) : null,
                  parameters.DQ != null ? Convert.ToBase64String(parameters.DQ) : null,
                  parameters.InverseQ != null ? Convert.ToBase64String(parameters.InverseQ) : null,
                  parameters.D != null ? Convert.ToBase64String(parameters.D) : null);
        }

        #endregion
    }
}
