/*
 * Caches a single static IAcpiApi, either the registry/hardware singleton or a simulator built
 * from recorded tables. Whichever Make overload runs first after Reset fixes the source, and the
 * table list given to later calls is ignored.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class AcpiApiFactory
    {
        private static IAcpiApi _acpi;

        public static void Reset()
        {
            _acpi = null;
        }
        public static IAcpiApi MakeAcpiApi()
        {
            if (_acpi != null)
            {
                return _acpi;
            }
            else
            {
                _acpi = ACPIRegistryTables.Instance;
                Logger.Write("AcpiTables set to reading from Registry/Hardware", "AcpiApiFactory", 3);
                return _acpi;
            }
        }
        /// <summary>
        /// The log message reads tables.Count, so the list must not be null even though the
        /// simulator is already stored by then.
        /// </summary>
        public static IAcpiApi MakeAcpiApi(List<AcpiTable> tables)
        {
            if (_acpi != null)
            {
                return _acpi;
            }
            _acpi = new AcpiApiSim(tables);
            Logger.Write(String.Format("Simulating ACPI Tables: input contains [{0}] ACPI tables", tables.Count), "AcpiApiFactory", 3);
            return _acpi;
        }
    }
}
