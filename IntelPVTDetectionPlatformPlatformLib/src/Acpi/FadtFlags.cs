/*
 * Bits of the FADT Flags field (ACPI specification, table "Fixed ACPI Description Table Fixed
 * Feature Flags") that the detection code tests.
 */
using System;

namespace Intel.PVT.Detection.Platform.PlatformLib.Acpi
{
    [Flags]
    public enum FadtFlags : uint
    {
        /// <summary>
        /// Bit 21: the platform is at least as power efficient in S0 idle as in S3.
        /// </summary>
        LOW_POWER_S0_IDLE_CAPABLE = FadtTable.LOW_POWER_S0_IDLE_CAPABLE_MASK
    }
}
