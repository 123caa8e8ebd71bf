/*
 * Base of the register family: a raw 32-bit register value with its bit fields cut out by
 * position and width. Subclasses name the fields of one register. Setting a field replaces only
 * that field's bits of RegisterValue (a value wider than the field is cut to the field), so a
 * register that is read, changed and written back keeps every other bit as it was read.
 */
namespace Intel.PVT.Common
{
    /// <summary>
    /// A 32-bit register value. The IPch getters declared as Register return the
    /// family-specific subclass, which callers cast to.
    /// </summary>
    public class Register
    {
        public Register(uint value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// The whole register, as read or as changed by the field setters.
        /// </summary>
        public uint RegisterValue { get; set; }

        /// <summary>
        /// Returns the field of the given width whose lowest bit is bit start of value, bit 0
        /// being the least significant; for example, GetBitRange(0x12345678, 24, 8) gives 0x12.
        /// </summary>
        /// <param name="value">Raw register value</param>
        /// <param name="start">Position of the field's lowest bit</param>
        /// <param name="width">Number of bits in the field</param>
        public static ulong GetBitRange(uint value, int start, int width)
        {
            return GetBits(value, start, width);
        }

        /// <summary>
        /// Field read over any register width, shared with the 8, 16 and 64-bit registers.
        /// </summary>
        internal static ulong GetBits(ulong value, int start, int width)
        {
            return (value >> start) & ((1UL << width) - 1);
        }

        /// <summary>
        /// Returns value with the field at start/width replaced by field and all other bits kept.
        /// </summary>
        internal static ulong SetBits(ulong value, int start, int width, ulong field)
        {
            var mask = ((1UL << width) - 1) << start;
            return (value & ~mask) | ((field << start) & mask);
        }

        protected ulong GetField(int start, int width)
        {
            return GetBits(RegisterValue, start, width);
        }

        protected void SetField(int start, int width, ulong field)
        {
            RegisterValue = (uint)SetBits(RegisterValue, start, width, field);
        }
    }
}
