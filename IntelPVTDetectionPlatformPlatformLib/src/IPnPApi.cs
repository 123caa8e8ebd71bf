/*
 * Declares Plug and Play queries: the full list of device information and a presence check by
 * device name.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common.Exceptions.Platform;
using Intel.PVT.Common.CommonTools;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface IPnPApi
    {
        /// <summary>
        /// Ger PnP information list
        /// </summary>
        /// <returns></returns>
        List<PnPInfo> GetPnPInfoList();
        bool IsPnpDevicePresent(string deviceName);
    }
}
