/*
 * Reads 8-bit and 32-bit I/O ports through the driver library obtained when the instance is
 * created.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Driver.DriverLib;

namespace Intel.PVT.Detection
{
    public class IoReadHw : IIoRead
    {
        /// <summary>
        /// Each instance fetches the driver library on construction, so creating an IoReadHw,
        /// including the one inside IoReadSim, throws DriverLibException when the library's type
        /// initializer fails.
        /// </summary>
        readonly IDriverLibAPI _driverLib = GetPvtDriverLibLocally();

        public uint ReadIoPort_8(uint port)
        {
            return _driverLib.ReadIOPort_8(port);
        }

        public uint ReadIOPort_32(uint port)
        {
            return _driverLib.ReadIOPort_32(port);
        }

        static IDriverLibAPI GetPvtDriverLibLocally()
        {
            IDriverLibAPI tempToken = null;


            try
            {
                tempToken = ManagedDriverLib.Instance;
            }
            catch (System.TypeInitializationException ex)
            {

                //This exception was determined to never have an inner exception
                //Inner Exception is typically: System.DllNotFoundException
                throw new DriverLibException("Unable to access driver due to error: " + ex.Message);
            }

            return tempToken;
        }


    }
}
