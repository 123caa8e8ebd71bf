/*
 * One bit of a 64-bit register value: BitN is 1 << N. CapabilitiesStructure tests the two
 * quadwords of a vendor-specific PCI capability with it, and the controller hub classes name the
 * capability bits they ask for by it.
 */
namespace Intel.PVT.Detection
{
    /// <summary>
    /// Masks of a single bit in a 64-bit value.
    /// </summary>
    public enum SingleBitMask : ulong
    {
        Bit11 = 1UL << 11,
        Bit20 = 1UL << 20,
        Bit21 = 1UL << 21,
        Bit22 = 1UL << 22,
        Bit28 = 1UL << 28,
        Bit29 = 1UL << 29,
        Bit31 = 1UL << 31,
        Bit35 = 1UL << 35,
        Bit36 = 1UL << 36,
        Bit37 = 1UL << 37,
        Bit38 = 1UL << 38,
        Bit42 = 1UL << 42,
        Bit43 = 1UL << 43,
        Bit44 = 1UL << 44,
        Bit46 = 1UL << 46,
        Bit48 = 1UL << 48,
        Bit50 = 1UL << 50
    }
}
