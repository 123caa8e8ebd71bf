/*
 * Signs the result files the wizard keeps (a test's XML result and its fingerprint) with an
 * enveloped XML signature, appended as the last child of the root element, so that a change made
 * to a file after the run shows. Each signing makes a new RSA key and puts its public half in the
 * signature's KeyInfo, and IsSignatureValid checks the file against that key. The source holds no
 * signing key, so a valid signature tells that the file is unchanged since it was signed, not who
 * signed it. Signing a signed file again replaces the earlier signature; signatures inside the
 * content are left alone and stay part of what is signed.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Common
{
    public static class AuthenticateResultFile
    {
        private const string THIS_MODULE = "AuthenticateResultFile";
        private const int KEY_BITS = 2048;

        /// <summary>
        /// Signs the XML file in place. Errors in reading, signing or writing are thrown.
        /// </summary>
        public static void SignResultFile(FileInfo resultFile)
        {
            using (new Tracer(THIS_MODULE))
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.Load(resultFile.FullName);

                XmlElement oldSignature = RootSignature(document);
                if (oldSignature != null)
                {
                    document.DocumentElement.RemoveChild(oldSignature);
                }

                using (var key = new RSACryptoServiceProvider(KEY_BITS))
                {
                    var signedXml = new SignedXml(document) { SigningKey = key };
                    var reference = new Reference(string.Empty);
                    reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                    signedXml.AddReference(reference);
                    signedXml.KeyInfo = new KeyInfo();
                    signedXml.KeyInfo.AddClause(new RSAKeyValue(key));
                    signedXml.ComputeSignature();
                    document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
                }

                document.Save(resultFile.FullName);
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write("Signed " + resultFile.FullName, THIS_MODULE, (int)LogLevel.Info);
            }
        }

        /// <summary>
        /// True if the file carries a signature made by SignResultFile that is valid for its
        /// present content; false for a file that is unsigned, altered or not XML.
        /// </summary>
        public static bool IsSignatureValid(FileInfo resultFile)
        {
            using (new Tracer(THIS_MODULE))
            {
                try
                {
                    var document = new XmlDocument { PreserveWhitespace = true };
                    document.Load(resultFile.FullName);
                    XmlElement signature = RootSignature(document);
                    if (signature == null)
                    {
                        return false;
                    }
                    var signedXml = new SignedXml(document);
                    signedXml.LoadXml(signature);
                    return signedXml.CheckSignature();
                }
                catch (XmlException)
                {
                    return false;
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The signature SignResultFile appended: the last XML-DSig Signature child of the root.
        /// </summary>
        private static XmlElement RootSignature(XmlDocument document)
        {
            for (XmlNode node = document.DocumentElement.LastChild; node != null; node = node.PreviousSibling)
            {
                if (node.NodeType == XmlNodeType.Element && node.LocalName == "Signature" &&
                    node.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }
    }
}
