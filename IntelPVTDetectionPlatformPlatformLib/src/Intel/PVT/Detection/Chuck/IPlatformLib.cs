/*
 * The platform queries that the detection classes take from PlatformLib: CPUID, the network
 * adapter list, SMBIOS tables, OS version, ACPI sleep and the platform width. Classes hold it as a
 * field so that a test or tool can hand them another implementation.
 */
using System;
using System.Collections.Generic;

namespace Intel.PVT.Detection.Chuck
{
    /// <summary>
    /// Platform queries answered by Chuck.Platform.PlatformLib
    /// </summary>
    public interface IPlatformLib
    {
        /// <summary>
        /// Executes CPUID for a leaf and ECX input; the outputs are EAX, EBX, ECX and EDX.
        /// </summary>
        void GetCpuId(CpuQueryType cpuQueryType, uint ecxValue,
            out uint value1, out uint value2, out uint value3, out uint value4);

        /// <summary>
        /// Network adapters of the NDIS LAN class on the PCI and USB buses
        /// </summary>
        IList<NicDevice> GetNicDevices();

        List<byte[]> GetBiosTables(uint number);
        byte GetTableByte(uint tableType, int tableNumber, int offset);
        byte GetTableSize(uint tableType, int offset);
        ushort GetTableWord(uint tableType, int tableNumber, int offset);
        uint GetTableDWord(uint tableType, int tableNumber, int offset);
        ulong GetTableQWord(uint tableType, int tableNumber, int offset);
        string GetTableString(uint tableType, int tableNumber, int stringStart, int stringNumber);

        string GetOSServicePack();
        OperatingSystem GetOSVersion();

        bool AcpiSuspendTemporary(int nSecs, bool connectedStandby);
        bool AcpiHibernateTemporary(int nSecs);

        byte GetSMBIOSMajorVersion();
        byte GetSMBIOSMinorVersion();

        bool IsPlatform64();
    }
}
