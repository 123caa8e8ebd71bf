using System;
using Intel.PVT.Common.CommonTools;
using Intel.PVT.Common.ExtensionMethods;

namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    /// <summary>
    /// A corse grained interface that manages the pciEx
    /// </summary>
    public interface IPciExpressCfg
    {
        /// <summary>
        /// Get the max segment count
        /// </summary>
        ushort MaxSegment { get; }

        /// <summary>
        /// Get the min segment count
        /// </summary>
        ushort MinSegment { get; }

        /// <summary>
        /// Get the start bus number for a given segment
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        byte GetStartBus(ushort seg);

        /// <summary>
        /// Get the end bus for a given segment
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        byte GetEndBus(ushort seg);

        /// <summary>
        /// Get the pcieX value for register in 32Bit
        /// </summary>
        /// <param name="bdf"></param>
        /// <param name="regOffset"></param>
        /// <returns></returns>
        uint GetPciRegVal32(BdfEx bdf, uint regOffset);

        /// <summary>
        /// Get the pci reg 64 bit value at [bus,device,func,offset] address
        /// </summary>
        /// <param name="bdf">bus, device func addr</param>
        /// <param name="regOffset">8 bit offset</param>
        /// <returns></returns>
        ulong GetPciRegVal64(BdfEx bdf, uint regOffset);

        /// <summary>
        /// Get the pci reg 16 bit value at [bus,device,func,offset] address
        /// </summary>
        /// <param name="bdf">bus, device func addr</param>
        /// <param name="regOffset">8 bit offset</param>
        /// <returns></returns>
        UInt16 GetPciRegVal16(BdfEx bdf, uint byteOffset);
        
        /// <summary>
        /// Get the pci reg 8 bit value at [bus,device,func,offset] address
        /// </summary>
        /// <param name="bdf">bus, device func addr</param>
        /// <param name="regOffset">8 bit offset</param>
        /// <returns></returns>
        byte GetPciRegVal08(BdfEx bdf, uint regOffset);

        /// <summary>
        /// Get the absolute physical address for the device BDF
        /// </summary>
        /// <param name="bdf"></param>
        /// <param name="regOffset"></param>
        /// <returns></returns>
        ulong GetHostAbsoluteAddressForPciExDevice(BdfEx bdf, uint regOffset);
    }
}
