/*
 * Holds a PCI Express address as segment, bus, device and function. Two addresses are equal when
 * all four parts are equal, so the type can key a dictionary. AsString gives the "(bus,dev,fn)"
 * text used in log and error messages; ToString adds the segment in front.
 */
using System;

namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    /// <summary>
    /// Segment, bus, device and function of a pciEx device
    /// </summary>
    public struct BdfEx : IEquatable<BdfEx>
    {
        private readonly ushort _segment;
        private readonly byte _bus;
        private readonly byte _device;
        private readonly byte _function;

        /// <summary>
        /// Callers pass ushort variables and int constants, so the parts are taken as ushort and
        /// stored in their register widths (bus, device and function are 8-bit).
        /// </summary>
        /// <param name="segment">segment group number</param>
        /// <param name="bus">bus number</param>
        /// <param name="device">device number</param>
        /// <param name="function">function number</param>
        public BdfEx(ushort segment, ushort bus, ushort device, ushort function)
        {
            _segment = segment;
            _bus = (byte)bus;
            _device = (byte)device;
            _function = (byte)function;
        }

        /// <summary>
        /// Address in segment 0
        /// </summary>
        /// <param name="bus">bus number</param>
        /// <param name="device">device number</param>
        /// <param name="function">function number</param>
        public BdfEx(ushort bus, ushort device, ushort function)
            : this(0, bus, device, function)
        {
        }

        public ushort Segment { get { return _segment; } }
        public byte Bus { get { return _bus; } }
        public byte Device { get { return _device; } }
        public byte Function { get { return _function; } }

        /// <summary>
        /// Bus, device and function in decimal, for example "(0,20,0)" for the xHCI controller.
        /// The segment is left out.
        /// </summary>
        /// <returns>"(bus,device,function)"</returns>
        public string AsString()
        {
            return string.Format("({0},{1},{2})", _bus, _device, _function);
        }

        /// <summary>
        /// Segment, bus, device and function in decimal, for example "0,0,20,0".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3}", _segment, _bus, _device, _function);
        }

        public bool Equals(BdfEx other)
        {
            return _segment == other._segment && _bus == other._bus &&
                   _device == other._device && _function == other._function;
        }

        public override bool Equals(object obj)
        {
            return obj is BdfEx && Equals((BdfEx)obj);
        }

        /// <summary>
        /// The same packing as an ECAM address: segment, bus, device (5 bits) and function (3 bits).
        /// </summary>
        public override int GetHashCode()
        {
            return (_segment << 16) | (_bus << 8) | ((_device & 0x1F) << 3) | (_function & 0x7);
        }
    }
}
