/*
 * OPTYPE, the 16-bit opcode type register of software sequencing (SPIBAR + 96h): two bits per
 * OPMENU slot, slot i in bits 2i+1:2i (0 read without address, 1 write without address, 2 read
 * with address, 3 write with address).
 */
namespace Intel.PVT.Common
{
    public class OptypeRegister
    {
        public OptypeRegister(ushort value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// Register bits 15:0.
        /// </summary>
        public ushort RegisterValue { get; set; }

        /// <summary>
        /// Type of opcode slot 0, bits 1:0.
        /// </summary>
        public byte OpcodeType0
        {
            get { return GetOpCodeTypeAtIndex(0); }
            set { RegisterValue = (ushort)Register.SetBits(RegisterValue, 0, 2, value); }
        }

        /// <summary>
        /// Type of opcode slot 1, bits 3:2.
        /// </summary>
        public byte OpcodeType1
        {
            get { return GetOpCodeTypeAtIndex(1); }
            set { RegisterValue = (ushort)Register.SetBits(RegisterValue, 2, 2, value); }
        }

        /// <summary>
        /// Returns the type of opcode slot index (0 to 7).
        /// </summary>
        public byte GetOpCodeTypeAtIndex(byte index)
        {
            return (byte)Register.GetBits(RegisterValue, 2 * index, 2);
        }
    }
}
