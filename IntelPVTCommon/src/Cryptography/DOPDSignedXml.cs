/*
 * An XML document that carries an enveloped XML signature (an XML-DSig <Signature> element), such
 * as a signed test policy or simulation input file. The constructor reads the whole document,
 * whitespace included, and closes the reader. Verify checks the first signature of the document
 * with SignedXml against the trusted public key Constants.SigningPublicKey, never against a key
 * the signature carries: a document signed with that key whose content is unchanged passes; a
 * document with no signature, with a malformed signature, signed with another key, or whose
 * content was altered after signing fails. The trusted key is a placeholder in this source, and
 * while it is, no signature verifies.
 */
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Intel.Cryptography
{
    public class DOPDSignedXml
    {
        public DOPDSignedXml(XmlReader reader)
        {
            Xml = new XmlDocument { PreserveWhitespace = true };
            using (reader)
            {
                Xml.Load(reader);
            }
        }

        /// <summary>
        /// The document read by the constructor.
        /// </summary>
        public XmlDocument Xml { get; private set; }

        /// <summary>
        /// True if the document has a signature made with the trusted key that is valid for its content.
        /// </summary>
        public bool Verify()
        {
            XmlNodeList signatures = Xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
            {
                return false;
            }
            try
            {
                using (var trustedKey = new RSACryptoServiceProvider())
                {
                    trustedKey.FromXmlString(Constants.SigningPublicKey);
                    var signedXml = new SignedXml(Xml);
                    signedXml.LoadXml((XmlElement)signatures[0]);
                    return signedXml.CheckSignature(trustedKey);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
            catch (XmlSyntaxException)
            {
                return false;
            }
        }
    }
}
