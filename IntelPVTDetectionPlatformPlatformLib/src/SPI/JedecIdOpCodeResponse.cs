/*
 * Holds the three bytes a flash component returns for the JEDEC Read ID opcode (9Fh), in the
 * order ISpiFlashApi.GetDeviceJedecData assigns them: manufacturer, capacity, memory type.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.SPI
{
    public class JedecIdOpCodeResponse
    {
        /// <summary>
        /// Unpacks a response held in an int: bits 7:0 manufacturer, 15:8 capacity, 23:16 memory
        /// type. GetDeviceJedecData passes 0 and sets the bytes through the properties.
        /// </summary>
        public JedecIdOpCodeResponse(int response)
        {
            Manufacturer = (byte)response;
            Capacity = (byte)(response >> 8);
            MemoryType = (byte)(response >> 16);
        }

        public byte Manufacturer { get; set; }

        public byte Capacity { get; set; }

        public byte MemoryType { get; set; }
    }
}
