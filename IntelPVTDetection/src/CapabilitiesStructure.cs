/*
 * Reads the first PCI capability of one device in segment 0. When that capability is
 * vendor-specific, it keeps the first sixteen bytes as two 64-bit words, which the controller hub
 * classes test bit by bit. All reading happens in the constructor; after that the object only
 * answers bit queries. VTd and Txt are plain flags that other code may set.
 */
using System;
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Parses out the Capability Structures
    /// </summary>
    class CapabilitiesStructure
    {
        private const uint PCI_STATUS_REGISTER = 0x06;
        private const uint CAP_PTR_REGISTER = 0x34;
        /// <summary>
        /// PCI capability ID for a vendor-specific capability; any other first capability leaves
        /// the length and both data words at zero, so every bit query returns false.
        /// </summary>
        private const uint VENDOR_CAP = 0x09;
        private const string THIS_MODULE = "CapabilitiesStructure";
        /// <summary>
        /// The Capabilities List bit sits in the low byte of the Status register, so an 8-bit read
        /// is enough to test it.
        /// </summary>
        private const UInt16 CAP_LIST_MASK = 0x0010;
        public bool VTd { get; set; }
        public bool Txt { get; set; }
        private readonly byte _length;
        private readonly byte _capType;
        private readonly ulong _capData;
        private readonly ulong _capData2;

        /// <summary>
        /// QW1 bits 0 to 31 come from the dword at the capability pointer and bits 32 to 63 from
        /// the dword four bytes on; Bit48, for example, is bit 16 of the dword at pointer + 4.
        /// </summary>
        public bool GetBitQW1(SingleBitMask mask)
        {
            return (_capData & (UInt64)mask) != 0;
        }

        /// <summary>
        /// QW2 holds the dword at pointer + 8 in its low half and pointer + 12 in its high half, so
        /// Bit11 is bit 11 of the dword at pointer + 8.
        /// </summary>
        public bool GetBitQW2(SingleBitMask mask)
        {
            return (_capData2 & (UInt64)mask) != 0;
        }

        public CapabilitiesStructure(IPciExpressCfg cfg, uint bus, uint device, uint func)
        {
            var addr = new BdfEx(0, (byte)bus, (byte)device, (byte)func);

            if ((cfg.GetPciRegVal08(addr, PCI_STATUS_REGISTER) & CAP_LIST_MASK) != 0)
            {
                // Only the first entry of the capability list is read; its next-pointer byte is
                // not followed.
                var currCapPtr = cfg.GetPciRegVal08(addr, CAP_PTR_REGISTER);
                _capType = cfg.GetPciRegVal08(addr, currCapPtr);

                Logger.Write(string.Format("Capability Structure Type: {0}", _capType),
                             THIS_MODULE, (int)LogType.L3);

                if (_capType == VENDOR_CAP)
                {
                    _length = cfg.GetPciRegVal08(addr, currCapPtr + 2u);
                    
                    // The high dword is shifted up 32 bits before the low dword is added; the
                    // halves never overlap, so the addition equals a bitwise OR.
                    ulong tmp = cfg.GetPciRegVal32(addr, currCapPtr + 4u);
                    _capData = tmp << 32;

                    tmp = cfg.GetPciRegVal32(addr, currCapPtr);
                    _capData += tmp;

                    tmp = cfg.GetPciRegVal32(addr, currCapPtr + 12u);
                    _capData2 = tmp << 32;

                    tmp = cfg.GetPciRegVal32(addr, currCapPtr + 8u);
                    _capData2 += tmp;

                    Logger.Write(string.Format("{0}_ CapPtr0 - length: 0x{1:X}, CapData: 0x{2:X}, CapData2: 0x{3:X}", new object[]{addr.AsString(), _length, _capData, _capData2}), THIS_MODULE, (int)LogType.L3);
                }
            }
        }
    }
}
