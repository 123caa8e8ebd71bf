/*
 * Signs a small policy with a throwaway RSA key and checks that DOPDSignedXml.Verify rejects the
 * signed copy, a copy altered after signing, and an unsigned copy, while the parsed document stays
 * readable. Sign builds an enveloped XML-DSig signature that carries its public key in KeyInfo,
 * and Read wraps a string in an XmlReader for the DOPDSignedXml constructor.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Intel.Cryptography;
using Xunit;

namespace Intel.PVT.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SignedXmlRefusesAnyKeyButTheTrustedOne()
        {
            string signed;
            using (RSA key = RSA.Create())
            {
                signed = Sign("<TestPolicy Brand=\"B\"><TestSpec El=\"1\"/></TestPolicy>", key);
            }

            // signed with a fresh key that carries itself in KeyInfo; the trusted key is a placeholder
            Assert.False(new DOPDSignedXml(Read(signed)).Verify());
            // Editing an attribute after signing changes the reference digest, so this copy fails
            // whatever key is trusted.
            Assert.False(new DOPDSignedXml(Read(signed.Replace("El=\"1\"", "El=\"2\""))).Verify());
            // Has no Signature element at all.
            Assert.False(new DOPDSignedXml(Read("<TestPolicy Brand=\"B\"><TestSpec El=\"1\"/></TestPolicy>")).Verify());

            // A failed Verify still leaves the loaded document reachable through Xml.
            var document = new DOPDSignedXml(Read(signed));
            Assert.Equal("TestPolicy", document.Xml.DocumentElement.Name);
        }

        private static string Sign(string xml, RSA key)
        {
            // Signatures digest whitespace text nodes too, so whitespace is preserved as loaded.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            var signedXml = new SignedXml(document) { SigningKey = key };
            var reference = new Reference { Uri = "" };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.KeyInfo = new KeyInfo();
            signedXml.KeyInfo.AddClause(new RSAKeyValue(key));
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }

        private static XmlReader Read(string xml)
        {
            return XmlReader.Create(new StringReader(xml));
        }
    }
}
