/*
 * What MemoryRegion.MakeRegion reads from a creator, in this order: the name, the low and high
 * addresses, the enabled and exists-for-platform flags, and the validity flag. Every
 * MemRegionCreator* class implements it; IsRegionValid comes from the MemoryRegionCreator base.
 */
using System;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Creator of one MemoryRegion.
    /// </summary>
    public interface IMemoryRegionCreator
    {
        /// <summary>
        /// Name of the Memory Region
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the Low address of the Memory Region
        /// </summary>
        UInt64 GetLowAddress();

        /// <summary>
        /// Returns the High address of the Memory Region
        /// </summary>
        UInt64 GetHighAddress();

        /// <summary>
        /// Returns whether or not the region is enabled
        /// </summary>
        bool GetIsRegionEnabled();

        /// <summary>
        /// Returns whether or not the region exists for the current platform
        /// </summary>
        bool GetRegionExistsForPlatform();

        /// <summary>
        /// True if the region is valid
        /// </summary>
        bool IsRegionValid { get; }
    }
}
