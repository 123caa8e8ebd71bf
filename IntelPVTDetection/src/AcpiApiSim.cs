/*
 * Serves ACPI tables from a recorded list instead of the machine, while device counts still come
 * from the registry/hardware singleton.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;

namespace Intel.PVT.Detection
{
    public class AcpiApiSim : IAcpiApi
    {
        private readonly List<AcpiTable> _tables = new List<AcpiTable>();

        /// <summary>
        /// The caller's list is kept by reference, so later changes to it show up in lookups and in
        /// GetAllTables.
        /// </summary>
        public AcpiApiSim(List<AcpiTable> tables)
        {
            _tables = tables;
        }
        /// <summary>
        /// The signature must be exactly four characters: "APIC" passes, "APC" throws. Every entry
        /// with that name and non-empty RawBytes is returned, so duplicate tables come back
        /// together, and zero matches throws instead of returning an empty list.
        /// </summary>
        public List<AcpiTable> GetTable(string signature)
        {
            if (signature.Length != 4)
            {
                throw new Exception(string.Format("AcpiTable signature {0} has the wrong length, needs to be 4 chars", signature));
            }

            List<AcpiTable> acpiTables = _tables.FindAll(t => (t.TableName == signature && t.RawBytes.Length != 0));

            if (acpiTables.Count == 0)
            {
                throw new Exception(string.Format("ACPI table {0} not found in simulation input: AcipApiSim", signature));
            }

            return acpiTables;
        }

        public List<AcpiTable> GetAllTables()
        {
            return _tables;
        }

        /// <summary>
        /// Ignores the recorded tables and queries the registry data.
        /// </summary>
        public int GetDeviceCount(string name, string nameSpace, string hIdString, string cIdString, string hIdInt, string hIdEisaId, string cIdInt, string cIdEisaId, string uniqueId)
        {
            return ACPIRegistryTables.Instance.GetDeviceCount(name,nameSpace,hIdString,cIdString,hIdInt,hIdEisaId,cIdInt,cIdEisaId,uniqueId); 
        }
    }
}
