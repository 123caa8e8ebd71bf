/*
 * A version of the tool in four parts, major.minor.hotfix.build, as the tool's assembly version
 * and the version strings in its saved files carry it. Make reads such a string; parts that are
 * left out count as 0, so "4.1" is 4.1.0.0, and an empty or missing string is 0.0.0.0. Versions
 * are ordered part by part from the major number down, which is how saved data from an older or a
 * newer tool and a minimum import version are told apart. PvtVersionInfo is the version of the
 * running application.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Intel.PVT.Common
{
    public class UVTVersion : IComparable<UVTVersion>, IComparable
    {
        public int MajorReleaseNumber { get; set; }

        public int MinorReleaseNumber { get; set; }

        public int HotFixNumber { get; set; }

        public int BuildNumber { get; set; }

        /// <summary>
        /// The version as major.minor.hotfix.build, for example 4.1.0.12.
        /// </summary>
        public string VersionString
        {
            get
            {
                return string.Format(PvtConstants.AppCulture, "{0}.{1}.{2}.{3}", MajorReleaseNumber, MinorReleaseNumber,
                    HotFixNumber, BuildNumber);
            }
        }

        /// <summary>
        /// Reads a version string of one to four dot-separated numbers.
        /// </summary>
        /// <exception cref="FormatException">A part is not a number, or there are more than four.</exception>
        public static UVTVersion Make(string version)
        {
            var result = new UVTVersion();
            if (string.IsNullOrEmpty(version))
            {
                return result;
            }

            string[] parts = version.Trim().Split('.');
            if (parts.Length > 4)
            {
                throw new FormatException("Version has more than four parts: " + version);
            }

            int[] numbers = new int[4];
            for (int i = 0; i < parts.Length; i++)
            {
                numbers[i] = int.Parse(parts[i], NumberStyles.None, PvtConstants.AppCulture);
            }
            result.MajorReleaseNumber = numbers[0];
            result.MinorReleaseNumber = numbers[1];
            result.HotFixNumber = numbers[2];
            result.BuildNumber = numbers[3];
            return result;
        }

        /// <summary>
        /// The version of the running application (its entry assembly).
        /// </summary>
        public static UVTVersion PvtVersionInfo()
        {
            Assembly application = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return Make(application.GetName().Version.ToString());
        }

        public int CompareTo(UVTVersion other)
        {
            if (ReferenceEquals(other, null))
            {
                return 1;
            }
            int result = MajorReleaseNumber.CompareTo(other.MajorReleaseNumber);
            if (result == 0)
            {
                result = MinorReleaseNumber.CompareTo(other.MinorReleaseNumber);
            }
            if (result == 0)
            {
                result = HotFixNumber.CompareTo(other.HotFixNumber);
            }
            if (result == 0)
            {
                result = BuildNumber.CompareTo(other.BuildNumber);
            }
            return result;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as UVTVersion);
        }

        public override bool Equals(object obj)
        {
            var other = obj as UVTVersion;
            return !ReferenceEquals(other, null) && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            return VersionString.GetHashCode();
        }

        public override string ToString()
        {
            return VersionString;
        }

        public static bool operator ==(UVTVersion left, UVTVersion right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(UVTVersion left, UVTVersion right)
        {
            return !(left == right);
        }

        public static bool operator <(UVTVersion left, UVTVersion right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(UVTVersion left, UVTVersion right)
        {
            return Compare(left, right) > 0;
        }

        public static bool operator <=(UVTVersion left, UVTVersion right)
        {
            return Compare(left, right) <= 0;
        }

        public static bool operator >=(UVTVersion left, UVTVersion right)
        {
            return Compare(left, right) >= 0;
        }

        /// <summary>
        /// Orders two versions; a missing version comes before any version.
        /// </summary>
        private static int Compare(UVTVersion left, UVTVersion right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null) ? 0 : -1;
            }
            return left.CompareTo(right);
        }
    }
}
