/*
 * Implements every IMmio read and write by forwarding it unchanged to one driver library object
 * shared by all instances. The driver is fetched once, when the class is first used, by
 * GetPvtDriverLibLocally.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Class implementation to real reads from hardware
    /// </summary>
    public class MmioHw : IMmio
    {
        /// <summary>
        /// Static initializer: it runs once per process, so every MmioHw, including the one inside
        /// MmioSim, uses the same driver object. If GetPvtDriverLibLocally throws here, the runtime
        /// reports a TypeInitializationException on first use of MmioHw, and later uses of the type
        /// fail the same way.
        /// </summary>
        private static IDriverLibAPI _driverLib = GetPvtDriverLibLocally();

        public ulong MMIoRead_64(ulong physAddress)
        {
            return _driverLib.MMIoRead_64(physAddress);
        }

        public uint MMIoRead_32(ulong physAddress)
        {
            return _driverLib.MMIoRead_32(physAddress);
        }

        public void MMIoWrite_32(ulong physAddress, uint value)
        {
            _driverLib.MMIoWrite_32(physAddress, value);
        }

        public byte MMIoRead_8(ulong physAddress)
        {
            return _driverLib.MMIoRead_8(physAddress);
        }

        public void MMIoWrite_8(ulong physAddress, byte value)
        {
            _driverLib.MMIoWrite_8(physAddress, value);
        }

        public ushort MMIoRead_16(ulong physAddress)
        {
            return _driverLib.MMIoRead_16(physAddress);
        }

        public void MMIoWrite_16(ulong physAddress, ushort value)
        {
            _driverLib.MMIoWrite_16(physAddress, value);
        }

        /// <summary>
        /// This method is only here because the csbios workarounds project used this callback
        /// Ideally it should instead always initialize it's own pvt driver lib because there is
        /// an edge case were the driver is uninstalled and reinstalled and then the
        /// ManagedDriverLib would not be valid anymore.
        /// </summary>
        /// <returns></returns>
        private static IDriverLibAPI GetPvtDriverLibLocally()
        {
            // The Tracer is disposed by the using block, so the trace scope ends whether the
            // lookup returns or throws.
            using (new Tracer("DetectionLibFactory"))
            {
                IDriverLibAPI driverLib = null;
                try
                {
                    driverLib = ManagedDriverLib.Instance;
                }
                catch (System.TypeInitializationException ex)
                {
                    // A failure in the driver library's own static setup is rethrown as
                    // DriverLibException carrying only the inner message.
                    throw new DriverLibException("Unable to access driver due to error: " + (ex.InnerException ?? ex).Message);
                }

                return driverLib;
            }
        }

         


    }
}
