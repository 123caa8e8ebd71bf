/*
 * Picks the Mmio record type from the name of the element it is stored in, so that the simulation
 * input reader can build each entry of an MMIO section before it reads it. Kept apart from Mmio.cs
 * because it names MmioRange.
 */
using System.Xml;

namespace Intel.PVT.Detection
{
    public abstract partial class Mmio
    {
        /// <summary>
        /// New, empty record for an element name: Mmio_8, Mmio_16, Mmio_32, Mmio_64 or Mmio_Range
        /// (the XmlRoot names the dump writes).
        /// </summary>
        /// <param name="elementName">name of the element holding the record</param>
        /// <returns>record to be filled by ReadXml</returns>
        public static Mmio MmioTypeFactory(string elementName)
        {
            switch (elementName)
            {
                case "Mmio_8":
                    return new Mmio8();
                case "Mmio_16":
                    return new Mmio16();
                case "Mmio_32":
                    return new Mmio32();
                case "Mmio_64":
                    return new Mmio64();
                case "Mmio_Range":
                    return new MmioRange();
                default:
                    throw new XmlException(string.Format("Unknown MMIO element {0}", elementName));
            }
        }
    }
}
