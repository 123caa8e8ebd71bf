/*
 * Reads a fixed set of registers at offsets from CONF_SPACE through DetectionEngine.Mmio and
 * returns them as named Mmio32 and Mmio64 entries in a fixed order. When the heap base and size
 * agree with the DPR value, it also copies the heap's contents into a byte array and appends it as
 * a MmioRange named BiosOSData. Every call reads the hardware again, because nothing is cached.
 */
using System.Collections.Generic;
using Intel.PVT.Detection;

namespace PlatformDump
{
    public class TxtMmioFactory
    {
        //****************************// 
        //********Key MMIO addr********//
        //****************************//
        private const uint CONF_SPACE = 0xFED30000;
        private const uint SINIT_BASE_ADDR = CONF_SPACE + 0x270;
        private const uint SINIT_SIZE_ADDR = CONF_SPACE + 0x278;
        private const uint HEAP_BASE_ADDR = CONF_SPACE + 0x300;
        private const uint HEAP_SIZE_ADDR = CONF_SPACE + 0x308;
        private const uint DPR_ADDR = CONF_SPACE + 0x330;
        /// <summary>
        /// Clears the low 20 bits of DPR, so the masked value is 1 MB aligned.
        /// </summary>
        private const uint DPR_TOP_MASK = 0xFFF00000;

        public static List<Mmio> GetTxtDataForPlatformDump()
        {
            ulong heapBase = DetectionEngine.Mmio.MMIoRead_64(HEAP_BASE_ADDR);
            ulong heapSize = DetectionEngine.Mmio.MMIoRead_64(HEAP_SIZE_ADDR);
            uint dpr = DetectionEngine.Mmio.MMIoRead_32(DPR_ADDR);
            var result = new List<Mmio>
            {
                new Mmio32(SINIT_SIZE_ADDR, DetectionEngine.Mmio.MMIoRead_32(SINIT_SIZE_ADDR), "SINIT.Size"),
                new Mmio64(SINIT_BASE_ADDR, DetectionEngine.Mmio.MMIoRead_64(SINIT_BASE_ADDR), "SINIT.BASE"),
                new Mmio64(HEAP_BASE_ADDR, heapBase, "HEAP.BASE"),
                new Mmio64(HEAP_SIZE_ADDR, heapSize, "HEAP.SIZE"),
                new Mmio32(DPR_ADDR, dpr, "DPR"),
            };
            // The heap is dumped only when its base is non-zero and the heap ends exactly at
            // masked DPR. For example, DPR 0x7F000005 masks to 0x7F000000, and subtracting a size
            // of 0x100000 gives 0x7EF00000, which must equal heapBase.
            if (heapBase != 0 && (dpr & DPR_TOP_MASK) - heapSize == heapBase)
            {
                // The byte count comes from the first 8 bytes at heapBase, not from
                // HEAP_SIZE_ADDR.
                var heapSizeValue = DetectionEngine.Mmio.MMIoRead_64(heapBase);
                ulong heapPosition = heapBase;
                var bytes = new byte[heapSizeValue]; 
                int heapIndex = 0;
                for (; heapPosition < heapBase + heapSizeValue; heapPosition += 4)
                {
                    uint heapValue = DetectionEngine.Mmio.MMIoRead_32(heapPosition);
                    if (heapPosition + 4 > heapBase + heapSizeValue)
                    {
                        var length = heapBase + heapSizeValue - heapPosition;
                        // For a 10-byte heap, the reads at offsets 0 and 4 fill 8 bytes. At offset
                        // 8 the length is 2, so case 1 copies the low two bytes and heapIndex ends
                        // at 10, the array length.
                        switch (length - 1)
                        {
                            case 0:
                                bytes[heapIndex++] = (byte)((heapValue & 0x000000FF));
                                break;
                            case 1:
                                bytes[heapIndex++] = (byte)((heapValue & 0x000000FF));
                                bytes[heapIndex++] = (byte)((heapValue & 0x0000FF00) >> 8);
                                break;
                            case 2:
                                bytes[heapIndex++] = (byte)((heapValue & 0x000000FF));
                                bytes[heapIndex++] = (byte)((heapValue & 0x0000FF00) >> 8);
                                bytes[heapIndex++] = (byte)((heapValue & 0x00FF0000) >> 16);
                                break;
                        }
                    }
                    else
                    {
                        // Bytes are stored lowest first, so the array keeps the order they have in
                        // memory.
                        bytes[heapIndex++] = (byte)((heapValue & 0x000000FF));
                        bytes[heapIndex++] = (byte)((heapValue & 0x0000FF00) >> 8);
                        bytes[heapIndex++] = (byte)((heapValue & 0x00FF0000) >> 16);
                        bytes[heapIndex++] = (byte)((heapValue & 0xFF000000) >> 24);
                    }
                }
                result.Add(new MmioRange(heapBase, "BiosOSData", bytes));
            }
            return result;
        }
    }
}
