/*
 * Holds a PCIe address as three 16-bit parts, bus, device and function, which only the constructor
 * sets and read-only properties expose.
 */
namespace Intel.PVT.Detection
{
    /// <summary>
    /// Represents a pcie device for ether
    /// firmware or platform (windows) level access
    /// </summary>
    public struct BDF
    {
        private readonly ushort _bus;
        private readonly ushort _device;
        private readonly ushort _function;

        /// <summary>
        /// Values are stored exactly as given, with no range checks, and default(BDF) yields 0, 0,
        /// 0.
        /// </summary>
        public BDF(ushort bus, ushort device, ushort function)
        {
            _bus = bus;
            _device = device;
            _function = function;
        }

        public ushort Bus { get { return _bus; } }
        public ushort Device { get { return _device; } }
        public ushort Function { get { return _function; } }
    }
}
