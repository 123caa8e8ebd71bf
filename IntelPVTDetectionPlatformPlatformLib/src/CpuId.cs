/*
 * Holds the four register values from one CPUID query and turns them into text. On 64-bit Windows
 * the static getters first ask a 64-bit helper pipe. On any failure there they set a shared flag
 * and fall back to the given platform library. Overloads without a library use a shared instance,
 * and the affinity variants tie the query to one logical processor.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Interfaces;
using Intel.PVT.Detection.Chuck;
using System;
using System.Linq;
using System.Text;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class CpuId
    {
        private readonly uint _a;
        private readonly uint _b;
        private readonly uint _c;
        private readonly uint _d;

        public CpuId(uint a, uint b, uint c, uint d)
        {
            _a = a;
            _b = b;
            _c = c;
            _d = d;
        }

        public uint A { get { return _a; } }
        public uint B { get { return _b; } }
        public uint C { get { return _c; } }
        public uint D { get { return _d; } }

        public static CpuId GetCpuId(CpuQueryType queryType)
        {
            return GetCpuId(queryType, 0);
        }

        public static CpuId GetCpuId(CpuQueryType queryType, uint ecxValue)
        {
            return GetCpuId(Intel.PVT.Detection.Chuck.Platform.PlatformLib.Instance, queryType, ecxValue);
        }

        /// <summary>
        /// Each call tries the pipe again; the flag set on failure does not stop later attempts
        /// here. ecxValue is passed through as the ECX input together with queryType.
        /// </summary>
        public static CpuId GetCpuId(IPlatformLib platformLib, CpuQueryType queryType, uint ecxValue)
        {
            uint a;
            uint b;
            uint c;
            uint d;

            if (Environment.Is64BitOperatingSystem)
            {
                // Test if pipe is enabled
                try
                {
                    var currentPipe = CpuIdMsr64BitService.PipeService;
                    if (currentPipe == null)
                    {
                        throw new Exception("Error getting pipe");
                    }
                    currentPipe.GetCpuId(queryType, ecxValue, out a, out b, out c, out d);
                    return new CpuId(a, b, c, d);
                }
                catch (Exception)
                {
                    // Swallows the pipe error so the query is still answered by the fallback
                    // below.
                    CpuIdMsr64BitService.ErrorReadingFrom64BitAppOccurred = true;
                }
            }

            platformLib.GetCpuId(queryType, ecxValue, out a, out b, out c, out d);
            return new CpuId(a, b, c, d);
        }

        public static CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType queryType, LogicalProcessor lp)
        {
            return GetCpuIdWithLogicalProcessorAffinity(queryType, 0, lp);
        }

        public static CpuId GetCpuIdWithLogicalProcessorAffinity(CpuQueryType queryType, uint ecxValue, LogicalProcessor lp)
        {
            return GetCpuIdWithLogicalProcessorAffinity(Intel.PVT.Detection.Chuck.Platform.PlatformLib.Instance, queryType, ecxValue, lp);
        }

        /// <summary>
        /// The pipe path hands lp to the pipe and changes no affinity itself; only the fallback
        /// path calls SetAffinity and ResetAffinity.
        /// </summary>
        public static CpuId GetCpuIdWithLogicalProcessorAffinity(IPlatformLib platformLib, CpuQueryType queryType, uint ecxValue,
            LogicalProcessor lp)
        {
            uint a;
            uint b;
            uint c;
            uint d;

            if (Environment.Is64BitOperatingSystem)
            {
                // Test if pipe is enabled
                try
                {
                    var currentPipe = CpuIdMsr64BitService.PipeService;
                    if (currentPipe == null)
                    {
                        throw new Exception("Error getting pipe");
                    }
                    currentPipe.GetCpuIdWithLogicalProcessorAffinity(queryType, ecxValue, lp, out a, out b, out c, out d);
                    return new CpuId(a, b, c, d);
                }
                catch (Exception)
                {
                    CpuIdMsr64BitService.ErrorReadingFrom64BitAppOccurred = true;
                }
            }

            // Wraps the fallback query between lp.SetAffinity and lp.ResetAffinity, in that order.
            lp.SetAffinity();
            try
            {
                platformLib.GetCpuId(queryType, ecxValue, out a, out b, out c, out d);
            }
            finally
            {
                lp.ResetAffinity();
            }

            return new CpuId(a, b, c, d);
        }

        /// <summary>
        /// Joins the registers in A, B, C, D order, four characters from each.
        /// </summary>
        public override string ToString()
        {
            StringBuilder idBuilder = new StringBuilder();
            idBuilder.Append(UintToString(_a));
            idBuilder.Append(UintToString(_b));
            idBuilder.Append(UintToString(_c));
            idBuilder.Append(UintToString(_d));
            return idBuilder.ToString();
        }

        public static implicit operator System.String(CpuId id)
        {
            return id.ToString();
        }

        /// <summary>
        /// Takes bytes from least to most significant, so 0x44434241 becomes "ABCD"; zero bytes
        /// become '\0' characters in the string.
        /// </summary>
        private static string UintToString(uint value)
        {
            char[] conversionArray = new char[4];
            for (int i = 0; i < 4; i++)
            {
                conversionArray[i] = (char)((value >> (8 * i)) & 0xFF);
            }
            return new string(conversionArray);
        }
    }
}
