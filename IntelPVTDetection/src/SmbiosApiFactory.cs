/*
 * Keeps one process-wide SMBIOS object. Whichever MakeSmbios overload runs first creates and
 * caches a hardware or simulated instance, and every later call of either overload returns that
 * same instance until Reset clears it.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Class to create a platform-specific SMBIOS API depending on the platform
    /// </summary>
    public class SmbiosApiFactory
    {
        private static ISmbios _smbiosApi;

        public static void Reset()
        {
            _smbiosApi = null;
        }

        public static ISmbios MakeSmbios()
        {
            if (_smbiosApi != null)
                return _smbiosApi;                          //do not initialize interfaces more than once

            _smbiosApi = new SmbiosApiHw();
            Logger.Write("SMBIOS set to reading from hardware", "Simulator", 3);
            return _smbiosApi;
        }

        /// <summary>
        /// If a hardware object is already cached, theTables is ignored and no simulation log line
        /// is written.
        /// </summary>
        public static ISmbios MakeSmbios(SmbiosTablesContainer theTables)
        {
            if (_smbiosApi != null)
                return _smbiosApi;                          //do not initialize interfaces more than once

            _smbiosApi = new SmbiosApiSim(theTables);
            Logger.Write(string.Format("Simulating SMBIOS tables: input contains {0} tables", theTables.ListSmbiosTable.Count),
                "Simulator", 3);
            return _smbiosApi;
        }
    }
}
