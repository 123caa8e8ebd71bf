/*
 * Constants shared by the tool's assemblies. AppCulture is the culture in which numbers and
 * versions are written as text: the invariant culture, so the text is the same on every system.
 */
using System.Globalization;

namespace Intel.PVT.Common
{
    public static class PvtConstants
    {
        /// <summary>
        /// The culture for formatting numbers shown or stored by the tool.
        /// </summary>
        public static readonly CultureInfo AppCulture = CultureInfo.InvariantCulture;
    }
}
