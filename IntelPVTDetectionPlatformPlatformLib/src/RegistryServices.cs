/*
 * Reads the Windows registry for the detection code. The hive is passed as the raw predefined key
 * handle value (HKEY_LOCAL_MACHINE is 0x80000002), which RegistryHive uses as well. The static
 * helpers answer "not there" with false or null; GetResourceListKeyValue returns the bytes of a
 * REG_RESOURCE_LIST or REG_FULL_RESOURCE_DESCRIPTOR value and throws DetectionException when the
 * value is missing or not binary.
 */
using Intel.PVT.Common.Exceptions;
using Microsoft.Win32;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class RegistryServices : IRegistryServices
    {
        public const uint HKEY_LOCAL_MACHINE = 0x80000002;

        public byte[] GetResourceListKeyValue(uint hive, string subKey, string keyName)
        {
            byte[] value = GetRegKeyValue(hive, subKey, keyName) as byte[];
            if (value == null)
            {
                throw new DetectionException(string.Format("Registry value {0}\\{1} is missing or is not a resource list", subKey, keyName));
            }
            return value;
        }

        public static bool CheckKeyExists(uint hive, string path)
        {
            using (RegistryKey key = OpenKey(hive, path))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Null when the key or value is missing or the value is not a DWORD.
        /// </summary>
        public static int? GetRegKeyValueInt32(uint hive, string path, string name)
        {
            object value = GetRegKeyValue(hive, path, name);
            return value is int ? (int?)value : null;
        }

        /// <summary>
        /// Null when the key or value is missing or the value is not a string.
        /// </summary>
        public static string GetRegKeyValueString(uint hive, string path, string name)
        {
            return GetRegKeyValue(hive, path, name) as string;
        }

        private static object GetRegKeyValue(uint hive, string path, string name)
        {
            using (RegistryKey key = OpenKey(hive, path))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        private static RegistryKey OpenKey(uint hive, string path)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(unchecked((RegistryHive)hive), RegistryView.Default))
            {
                return baseKey.OpenSubKey(path);
            }
        }
    }
}
