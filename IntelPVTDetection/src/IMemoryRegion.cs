/*
 * The read side of MemoryRegion: one physical memory region with its name, inclusive low and high
 * addresses and its flags.
 */
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Represents a memory region for the memory region validation test.
    /// </summary>
    public interface IMemoryRegion
    {
        /// <summary>
        /// Name of the Memory Region
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the High address of the Memory Region
        /// </summary>
        UInt64 HighAddress { get; }

        /// <summary>
        /// Returns the Low address of the Memory Region
        /// </summary>
        UInt64 LowAddress { get; }

        /// <summary>
        /// Flag indicating if the Memory Region is enabled
        /// </summary>
        bool IsRegionEnabled { get; }

        /// <summary>
        /// Flag indicating if the Memory Region is valid
        /// </summary>
        bool IsRegionValid { get; }

        /// <summary>
        /// Flag indicating if the Memory Region should be repeated for each thread
        /// </summary>
        bool HasThreadScope { get; }

        /// <summary>
        /// Flag indicating if the Memory Region exists (= true) or not (= false) for the given platform.
        /// </summary>
        bool RegionExistsForPlatform { get; }

        /// <summary>
        /// ID for the Memory Region when a thread scope is required.
        /// </summary>
        string ThreadId { get; }
    }
}
