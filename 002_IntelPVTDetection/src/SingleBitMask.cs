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
        Bit0 = 1UL << 0,
        Bit1 = 1UL << 1,
        Bit2 = 1UL << 2,
        Bit3 = 1UL << 3,
        Bit4 = 1UL << 4,
        Bit5 = 1UL << 5,
        Bit6 = 1UL << 6,
        Bit7 = 1UL << 7,
        Bit8 = 1UL << 8,
        Bit9 = 1UL << 9,
        Bit10 = 1UL << 10,
        Bit11 = 1UL << 11,
        Bit12 = 1UL << 12,
        Bit13 = 1UL << 13,
        Bit14 = 1UL << 14,
        Bit15 = 1UL << 15,
        Bit16 = 1UL << 16,
        Bit17 = 1UL << 17,
        Bit18 = 1UL << 18,
        Bit19 = 1UL << 19,
        Bit20 = 1UL << 20,
        Bit21 = 1UL << 21,
        Bit22 = 1UL << 22,
        Bit23 = 1UL << 23,
        Bit24 = 1UL << 24,
        Bit25 = 1UL << 25,
        Bit26 = 1UL << 26,
        Bit27 = 1UL << 27,
        Bit28 = 1UL << 28,
        Bit29 = 1UL << 29,
        Bit30 = 1UL << 30,
        Bit31 = 1UL << 31,
        Bit32 = 1UL << 32,
        Bit33 = 1UL << 33,
        Bit34 = 1UL << 34,
        Bit35 = 1UL << 35,
        Bit36 = 1UL << 36,
        Bit37 = 1UL << 37,
        Bit38 = 1UL << 38,
        Bit39 = 1UL << 39,
        Bit40 = 1UL << 40,
        Bit41 = 1UL << 41,
        Bit42 = 1UL << 42,
        Bit43 = 1UL << 43,
        Bit44 = 1UL << 44,
        Bit45 = 1UL << 45,
        Bit46 = 1UL << 46,
        Bit47 = 1UL << 47,
        Bit48 = 1UL << 48,
        Bit49 = 1UL << 49,
        Bit50 = 1UL << 50,
        Bit51 = 1UL << 51,
        Bit52 = 1UL << 52,
        Bit53 = 1UL << 53,
        Bit54 = 1UL << 54,
        Bit55 = 1UL << 55,
        Bit56 = 1UL << 56,
        Bit57 = 1UL << 57,
        Bit58 = 1UL << 58,
        Bit59 = 1UL << 59,
        Bit60 = 1UL << 60,
        Bit61 = 1UL << 61,
        Bit62 = 1UL << 62,
        Bit63 = 1UL << 63
    }
}
