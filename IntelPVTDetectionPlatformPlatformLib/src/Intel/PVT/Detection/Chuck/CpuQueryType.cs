/*
 * Names the CPUID leaves the detection code asks for. Each value is the leaf number placed in EAX,
 * so callers compare values with the maximum leaf a processor reports, and OR UnlockedCall with
 * ZeroCall to get the base of the extended range. Several leaves carry two names. CpuIdInfo walks
 * Enum.GetValues to record every leaf in the platform dump, so a leaf with two names is recorded
 * twice.
 */
namespace Intel.PVT.Detection.Chuck
{
    /// <summary>
    /// CPUID leaf (EAX input) of a query
    /// </summary>
    public enum CpuQueryType : uint
    {
        /// <summary>Leaf 0: maximum basic leaf and the vendor string</summary>
        ZeroCall = 0x00000000,
        VendorString1 = 0x00000000,

        /// <summary>Leaf 1: family, model, stepping and feature flags</summary>
        Type = 0x00000001,

        /// <summary>Leaf 2: cache and TLB descriptors</summary>
        Caches1 = 0x00000002,

        /// <summary>Leaf 4: deterministic cache parameters, walked by sub-leaf</summary>
        CacheParameters = 0x00000004,
        DeterministicCacheParameters = 0x00000004,

        /// <summary>Leaf 7: structured extended feature flags (sub-leaf 0)</summary>
        ExtendedFeatures = 0x00000007,
        ExtendedFeaturesAndProcessorSupport = 0x00000007,

        /// <summary>Leaf 0xB: extended topology (x2APIC id), walked by sub-leaf</summary>
        RawApic2 = 0x0000000B,
        ExtendedFeaturesAndProcessorTopology = 0x0000000B,

        /// <summary>Leaf 0x80000000: maximum extended leaf</summary>
        UnlockedCall = 0x80000000,
        EndOfExtendedFunctions = 0x80000000,

        /// <summary>Leaves 0x80000002 to 0x80000004: processor brand string</summary>
        BrandStringPart1 = 0x80000002,
        ProcessorBrandString1 = 0x80000002,
        BrandStringPart2 = 0x80000003,
        ProcessorBrandString2 = 0x80000003,
        BrandStringPart3 = 0x80000004,

        /// <summary>Leaf 0x80000008: physical and linear address sizes</summary>
        VirtualToPhysical = 0x80000008,
    }
}
