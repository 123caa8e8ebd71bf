// Stand-in for the PVT kernel driver's managed wrapper (Intel.PVT.Detection.Driver.DriverLib,
// ManagedDriverLib), which loads the driver on first use and reads physical memory, I/O ports and
// MSRs through it. No such driver exists here: Instance still returns an object, because the
// project builds hardware readers even in a simulated run, but every read and write on it throws
// DriverLibException, which the callers already turn into a failed detection.
namespace Intel.PVT.Detection.Driver.DriverLib
{
    public sealed class ManagedDriverLib : IDriverLibAPI
    {
        private const string NO_DRIVER = "The PVT driver is not available: no driver is installed on this machine";

        private static readonly ManagedDriverLib _instance = new ManagedDriverLib();

        private ManagedDriverLib()
        {
        }

        /// <summary>
        /// The one driver object of the process
        /// </summary>
        public static IDriverLibAPI Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Stops the driver; there is none, so this does nothing
        /// </summary>
        public static void ForceUnload()
        {
        }

        public byte MMIoRead_8(ulong physAddress)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public ushort MMIoRead_16(ulong physAddress)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public uint MMIoRead_32(ulong physAddress)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public ulong MMIoRead_64(ulong physAddress)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public void MMIoWrite_8(ulong physAddress, byte value)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public void MMIoWrite_16(ulong physAddress, ushort value)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public void MMIoWrite_32(ulong physAddress, uint value)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public uint ReadIOPort_8(uint port)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public uint ReadIOPort_32(uint port)
        {
            throw new DriverLibException(NO_DRIVER);
        }

        public ulong ReadMSR(uint msrAddress)
        {
            throw new DriverLibException(NO_DRIVER);
        }
    }
}
