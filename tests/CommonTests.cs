using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Intel.Cryptography;
using Intel.PVT.Common;
using Xunit;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// A Serializeable subclass shaped like the policy and result classes: attributes, elements, a
    /// list, and state that is not serialized.
    /// </summary>
    [XmlType(TypeName = "Sample")]
    public class SampleSerializeable : Serializeable
    {
        private readonly List<string> _items = new List<string>();

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlElement("Count")]
        public ulong Count { get; set; }

        [XmlArray("Items"), XmlArrayItem("Item")]
        public List<string> Items
        {
            get { return _items; }
        }

        public List<string> GetItems()
        {
            return _items;
        }
    }

    public class CommonTests
    {
        [Fact]
        public void SerializeableRoundTripFillsTheObjectItself()
        {
            var original = new SampleSerializeable { Name = "Policy ≥ 5", Count = ulong.MaxValue };
            original.Items.Add("a");
            original.Items.Add("b");

            string xml = Serializeable.Serialize(original);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);

            var fresh = new SampleSerializeable();
            fresh.Deserialize(xml);

            Assert.Equal("Policy ≥ 5", fresh.Name);
            Assert.Equal(ulong.MaxValue, fresh.Count);
            Assert.Equal(new[] { "a", "b" }, fresh.GetItems());

            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, xml);
                var fromFile = new SampleSerializeable();
                fromFile.DeserializeFromPath(path);
                Assert.Equal(xml, Serializeable.Serialize(fromFile));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UvtVersionsOrderPartByPartAndNumerically()
        {
            var versions = new[] { "4.10", "4.2", "4.1.0.1", "", "4.1", "5" }.Select(UVTVersion.Make).ToList();
            versions.Sort();

            Assert.Equal(new[] { "0.0.0.0", "4.1.0.0", "4.1.0.1", "4.2.0.0", "4.10.0.0", "5.0.0.0" },
                         versions.Select(v => v.VersionString));
            Assert.True(UVTVersion.Make("4.1") == UVTVersion.Make("4.1.0.0"));
            Assert.True(UVTVersion.Make("4.9.9.9") < UVTVersion.Make("4.10"));
            Assert.True(UVTVersion.Make("4.2") >= UVTVersion.Make("4.1.3"));
            Assert.Throws<FormatException>(() => UVTVersion.Make("4.x"));
        }

        [Fact]
        public void EncryptedResultsDecryptWithTheSameKey()
        {
            const string results = "<SCTU Version=\"1.0\">results</SCTU>";

            byte[] aesBuffer;
            Assert.True(AESCrypto.EncryptBuffer(results, out aesBuffer, "key one"));
            using (Aes aes = Aes.Create())
            {
                Assert.Equal(results, Decrypt(aes, aesBuffer, DeriveKey("key one", 32)));
                Assert.NotEqual(results, TryDecrypt(aes, aesBuffer, DeriveKey("key two", 32)));
            }

            byte[] desBuffer = null;
            Assert.True(DesCrypto.EncryptBuffer(results, ref desBuffer, "key one"));
            using (DES des = DES.Create())
            {
                Assert.Equal(results, Decrypt(des, desBuffer, DeriveKey("key one", 8)));
            }
        }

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
            Assert.False(new DOPDSignedXml(Read(signed.Replace("El=\"1\"", "El=\"2\""))).Verify());
            Assert.False(new DOPDSignedXml(Read("<TestPolicy Brand=\"B\"><TestSpec El=\"1\"/></TestPolicy>")).Verify());

            var document = new DOPDSignedXml(Read(signed));
            Assert.Equal("TestPolicy", document.Xml.DocumentElement.Name);
        }

        private static byte[] DeriveKey(string key, int length)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key)).Take(length).ToArray();
            }
        }

        /// <summary>
        /// Decrypts a buffer laid out as IV followed by CBC/PKCS7 ciphertext of UTF-8 text.
        /// </summary>
        private static string Decrypt(SymmetricAlgorithm algorithm, byte[] buffer, byte[] key)
        {
            int ivLength = algorithm.BlockSize / 8;
            algorithm.Key = key;
            algorithm.IV = buffer.Take(ivLength).ToArray();
            using (ICryptoTransform decryptor = algorithm.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(buffer, ivLength, buffer.Length - ivLength);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static string TryDecrypt(SymmetricAlgorithm algorithm, byte[] buffer, byte[] key)
        {
            try
            {
                return Decrypt(algorithm, buffer, key);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private static string Sign(string xml, RSA key)
        {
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
