/*
 * Declares ACPI table retrieval by signature or all at once, and a device count over namespace and
 * ID criteria.
 */
using System.Collections.Generic;
using System.Management;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;
using Intel.PVT.Common.CommonTools;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    public interface IAcpiApi
    {
        List<AcpiTable> GetTable(string signature);

        List<AcpiTable> GetAllTables();

        /// <summary>
        /// Every criterion is passed as a string, including the integer and EISA ID forms.
        /// </summary>
        int GetDeviceCount(string name, string nameSpace, string hIdString, string cIdString, string hIdInt, string hIdEisaId, string cIdInt, string cIdEisaId, string uniqueId);
    }
}
