// Stand-in for the managed wrapper of the PVT kernel driver (Intel.PVT.Detection.Driver.DriverLib),
// which gives raw physical-memory MMIO, I/O-port and MSR access on Windows and is not available
// here. This file declares the driver's interface with the members the project calls.
namespace Intel.PVT.Detection.Driver.DriverLib
{
    /// <summary>
    /// Raw hardware access through the kernel driver. It extends IMmio, whose members it shares,
    /// so callers can hand the driver on wherever an IMmio is expected.
    /// </summary>
    public interface IDriverLibAPI : Intel.PVT.Common.IMmio
    {
        uint ReadIOPort_8(uint port);

        uint ReadIOPort_32(uint port);

        /// <summary>
        /// Reads an MSR on the processor the calling thread runs on
        /// </summary>
        ulong ReadMSR(uint msrAddress);
    }
}
