/*
 * Reads model-specific registers on real hardware. On a 64-bit operating system each read first
 * goes through the 64-bit pipe service; if that service is missing or its call throws, a shared
 * error flag is set and the read falls back to the driver library fetched when the instance was
 * created.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Interfaces;
using Intel.PVT.Detection.Driver.DriverLib;
using System;

namespace Intel.PVT.Detection
{
    public class MsrHw : Common.IMsr
    {
        /// <summary>
        /// Instance initializer, so each new MsrHw looks up the driver, and a DriverLibException
        /// from GetPvtDriverLibLocally escapes the constructor directly.
        /// </summary>
        private readonly IDriverLibAPI _driverLib = GetPvtDriverLibLocally();

        /// <summary>
        /// This method is only here because the csbios workarounds project used this callback
        /// Ideally it should instead always initialize it's own pvt driver lib because there is
        /// an edge case were the driver is uninstalled and reinstalled and then the
        /// ManagedDriverLib would not be valid anymore.
        /// </summary>
        /// <returns></returns>
        private static IDriverLibAPI GetPvtDriverLibLocally()
        {
            IDriverLibAPI driverLib = null;
            try
            {
                driverLib = ManagedDriverLib.Instance;
            }
            catch (System.TypeInitializationException ex)
            {
                throw new DriverLibException("Unable to access driver due to error: " + ex.Message);
            }

            return driverLib;
        }

        public ulong ReadMSR(uint msrAddress)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    // A null service is turned into an exception so it takes the same catch path
                    // as a failed pipe call.
                    var service = (ICpuIdMsr64Bit)CpuIdMsr64BitService.PipeService;
                    if(service == null)
                    {
                        throw new Exception("Error getting pipe");
                    }
                    return service.ReadMSR(msrAddress);
                }
                catch (Exception)
                {
                    // The exception is swallowed; only the flag records that the pipe failed, and
                    // the driver read below supplies the value.
                    CpuIdMsr64BitService.ErrorReadingFrom64BitAppOccurred = true;
                }
            }

            return _driverLib.ReadMSR(msrAddress);
        }

        public ulong ReadMsrWithLogicalProcessorAffinity(uint msrAddress, ILogicalProcessor logicalProcessorToReadFrom)
        {
            try
            {         
                if (Environment.Is64BitOperatingSystem)
                {
                    var service = (ICpuIdMsr64Bit)CpuIdMsr64BitService.PipeService;
                    if (service == null)
                    {
                        throw new Exception("Error getting pipe");
                    }
                    // The cast requires the argument to be a LogicalProcessor; any other
                    // ILogicalProcessor throws InvalidCastException, which the catch handles like
                    // a pipe failure.
                    return service.ReadMsrWithLogicalProcessorAffinity(msrAddress, (LogicalProcessor)logicalProcessorToReadFrom);
                }
            }
            catch (Exception)
            {
                //failed to read with remote call, log and fall back on setting affinity and reading normally
                CpuIdMsr64BitService.ErrorReadingFrom64BitAppOccurred = true; 
            }

            //64bit read failed fallback on setting affinity and reading normally
            logicalProcessorToReadFrom.SetAffinity();
            // The driver read runs on whatever processor the calling thread is on, so affinity is
            // set to the requested logical processor just before and reset right after; this path
            // runs on 32-bit systems and after any pipe failure.
            try
            {
                return _driverLib.ReadMSR(msrAddress);
            }
            finally
            {
                logicalProcessorToReadFrom.ResetAffinity();
            }
        }
    
    }
}
