/*
 * Runs a WMI query in a scope such as root\CIMV2. The query is either a WQL SELECT statement or a
 * bare class name, which selects every instance of that class. Off Windows, or when WMI refuses,
 * the ManagementException or PlatformNotSupportedException reaches the caller.
 */
using System.Management;

namespace Intel.PVT.Common
{
    public static class WmiHelper
    {
        public static ManagementObjectCollection QueryWmi(string scope, string query)
        {
            var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new SelectQuery(query));
            return searcher.Get();
        }
    }
}
