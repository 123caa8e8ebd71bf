/*
 * SSFC bits 7:0, the low byte of the software sequencing flash control register (byte 1 of the
 * dword at SPIBAR + 90h).
 */
namespace Intel.PVT.Common
{
    public class SsfcLowRegister
    {
        public SsfcLowRegister(byte value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// Register bits 7:0.
        /// </summary>
        public byte RegisterValue { get; set; }

        /// <summary>
        /// SCGO, bit 1: setting it starts the cycle.
        /// </summary>
        public ulong SpiCycleGo
        {
            get { return Register.GetBits(RegisterValue, 1, 1); }
            set { RegisterValue = (byte)Register.SetBits(RegisterValue, 1, 1, value); }
        }

        /// <summary>
        /// COP, bits 6:4: the OPMENU slot of the opcode to issue.
        /// </summary>
        public ulong CycleOpcodePointer
        {
            get { return Register.GetBits(RegisterValue, 4, 3); }
            set { RegisterValue = (byte)Register.SetBits(RegisterValue, 4, 3, value); }
        }
    }
}
