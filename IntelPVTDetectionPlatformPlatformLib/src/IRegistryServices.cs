/*
 * Declares one registry read that returns a value's bytes, with the hive passed as a raw uint
 * rather than as a RegistryKey.
 */
using Microsoft.Win32;

using LOG = Intel.PVT.Common.CommonTools.Constants;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface IRegistryServices
    {
        /// <summary>
        /// returns the values of the registry key after checking REG_FULL_RESOURCE_DESCRIPTOR, if exists
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="subKey"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        byte[] GetResourceListKeyValue(uint hive, string subKey, string keyName);
    }
}
