using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Xunit;

namespace Intel.PVT.Tests
{
    public class HardwareBoundaryTests
    {
        [Fact]
        public void BdfExIsEqualByAllFourPartsAndPrintsBusDevFn()
        {
            var xhci = new BdfEx(0, 20, 0);
            var keys = new Dictionary<BdfEx, int> { { new BdfEx(0, 0, 20, 0), 1 } };

            Assert.True(xhci.Equals(new BdfEx(0, 0, 20, 0)));
            Assert.True(keys.ContainsKey(xhci));
            Assert.False(xhci.Equals(new BdfEx(1, 0, 20, 0)));
            Assert.False(xhci.Equals(new BdfEx(0, 20, 1)));
            Assert.Equal("(0,20,0)", xhci.AsString());
            Assert.Equal("1,0,20,0", new BdfEx(1, 0, 20, 0).ToString());
        }

        [Fact]
        public void MmioRegisterRoundTripsThroughItsElement()
        {
            var written = new Mmio64(0xFED90008, 0x400000C0660462, "GFX VT-d cap", 1, "partial read");
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // As the dump writes each record: XmlSerializer on the runtime type, no namespaces.
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                new XmlSerializer(written.GetType()).Serialize(writer, written, ns);
            }

            Assert.Equal("<Mmio_64 PackageNumber=\"1\" Address=\"FED90008\" Value=\"400000C0660462\" " +
                         "Name=\"GFX VT-d cap\" ErrorMessage=\"partial read\" />", text.ToString());

            var read = new Mmio64();
            using (var reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                reader.MoveToContent();
                read.ReadXml(reader);
            }

            Assert.Equal(written.Address, read.Address);
            Assert.Equal(written.Value, read.Value);
            Assert.Equal(written.RegisterName, read.RegisterName);
            Assert.Equal(written.PackageNum, read.PackageNum);
            Assert.Equal(written.ErrorMessage, read.ErrorMessage);
        }

        [Fact]
        public void ByteBlobsRoundTripThroughADumpFile()
        {
            var cmd = new byte[20];
            for (var i = 0; i < cmd.Length; i++)
            {
                cmd[i] = (byte)(0xF0 + i);
            }
            var dump = new TpmDump();
            dump.Records.Add(new TPMData("TPM20_GET_CAP_ALL", new TableData(cmd), new TableData(new byte[0]), "0"));
            dump.Records.Add(new TPMData("TPM20_NV_READ_PUBLIC_AUX", new TableData(new byte[] { 0x80, 0x01 }), new TableData(null), "18B"));

            var file = Path.GetTempFileName();
            try
            {
                dump.Serialize(file);
                var text = File.ReadAllText(file);
                var loaded = new TpmDump();
                loaded.Deserialize(file);

                Assert.Contains("<PlatformDumpContainer>", text);
                Assert.Contains("<RspBuff numBytes=\"0\"></RspBuff>", text);
                Assert.Equal(dump.Records, loaded.Records);
                Assert.Null(loaded.Records[1].RspBuff.Bytes);     // no reply stays no reply
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A container that writes and reads TPM records the way the dump and the simulation
        /// input do.
        /// </summary>
        [XmlRoot("PlatformDumpContainer")]
        public class TpmDump : PlatformDump.PlatformDumpSerialization, IXmlSerializable
        {
            public readonly List<TPMData> Records = new List<TPMData>();

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                var serializer = new XmlSerializer(typeof(TPMData));
                reader.ReadToFollowing("TPMData");
                while (reader.Name == "TPMData")
                {
                    Records.Add((TPMData)serializer.Deserialize(reader));
                    reader.MoveToContent();
                }
            }

            public void WriteXml(XmlWriter writer)
            {
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);
                writer.WriteStartElement("TPMCommandResponsePairs");
                foreach (var record in Records)
                {
                    new XmlSerializer(typeof(TPMData)).Serialize(writer, record, ns);
                }
                writer.WriteEndElement();
            }
        }
    }
}
