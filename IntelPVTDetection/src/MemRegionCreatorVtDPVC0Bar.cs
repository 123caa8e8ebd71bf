/*
 * Supplies the VT-d PVC0 region to its base class. Its address and enable state come from the CPU
 * object, and its size is fixed at 0x1000 bytes. Caching and error handling are done by
 * MemRegionCreatorBarOffset.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using System;

namespace Intel.PVT.Detection
{
    #region InteroperabilityDecorators
    /// <summary>
    /// Creator of the VTDPVC0BAR memory range based on supplied bus/device/func
    /// and integrated graphics state.
    /// </summary>
    /// <remarks>
    /// The variables cannot represent pointer math correctly, but since
    /// we use them to represent addresses using varilables efficient and
    /// accurate.
    /// </remarks>
    public class MemRegionCreatorVtDPVC0Bar : MemRegionCreatorBarOffset, IMemoryRegionCreator
    {

        #region Public methods
    #endregion Public methods

        #region Constants, Types
        /// <summary>
        /// The VT-d PVC0 region is the same size, 4K
        /// </summary>
        protected override UInt64 RegionLength
        {
            // Example: a base of 0xFED91000 gives a high address of 0xFED91FFF.
            get { return 0x1000; }
        }
        protected override UInt64 TheBarAddress
        {
            // Read once by the base class. If it throws, the region is reported at address 0 and
            // disabled.
            get { return CPU.Instance.VTDPVC0BARAddress; }
        }
        protected override Boolean IsEnabled
        {
            // Any exception raised here is turned into false by GetIsRegionEnabled.
            get
            { return CPU.Instance.IsVTDPVC0BarEnabled; }
        }
    #endregion Constants, Types


        public override string Name
        {
            get { return "VTDPVC0BAR"; }
        }

        /// <summary>
        /// Always reported as existing; only enablement varies.
        /// </summary>
        public bool GetRegionExistsForPlatform()
        {
            return true;
        }
    }
    #endregion
}
