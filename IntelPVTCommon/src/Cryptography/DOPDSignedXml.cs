/*
 * An XML document that carries an enveloped XML signature (an XML-DSig <Signature> element), such
 * as a signed test policy or simulation input file. The constructor reads the whole document,
 * whitespace included, and closes the reader. Verify checks the first signature of the document
 * with SignedXml against the public key in the signature's own KeyInfo: a document whose signed
 * content and signature agree passes; a document with no signature, with a malformed signature,
 * with no key, or whose content was altered after signing fails. No signing key is part of this
 * source, so Verify does not tell who signed.
 */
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
        /// True if the document has a signature that is valid for its content.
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
                var signedXml = new SignedXml(Xml);
                signedXml.LoadXml((XmlElement)signatures[0]);
                return signedXml.CheckSignature();
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
