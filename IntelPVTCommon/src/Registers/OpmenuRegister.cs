/*
 * OPMENU, the 64-bit opcode menu of software sequencing (SPIBAR + 98h): eight one-byte SPI
 * opcodes, slot i in bits 8i+7:8i. Slot i pairs with the type at index i of OPTYPE.
 */
namespace Intel.PVT.Common
{
    public class OpmenuRegister
    {
        /// <summary>
        /// Number of opcode slots.
        /// </summary>
        private const int NUMBER_OF_OPCODES = 8;

        public OpmenuRegister(ulong value)
        {
            RegisterValue = value;
        }

        /// <summary>
        /// Register bits 63:0.
        /// </summary>
        public ulong RegisterValue { get; set; }

        /// <summary>
        /// Opcode slot 0, bits 7:0.
        /// </summary>
        public byte AllowableOpcode0
        {
            get { return (byte)Register.GetBits(RegisterValue, 0, 8); }
            set { RegisterValue = Register.SetBits(RegisterValue, 0, 8, value); }
        }

        /// <summary>
        /// Opcode slot 1, bits 15:8.
        /// </summary>
        public byte AllowableOpcode1
        {
            get { return (byte)Register.GetBits(RegisterValue, 8, 8); }
            set { RegisterValue = Register.SetBits(RegisterValue, 8, 8, value); }
        }

        /// <summary>
        /// Returns the eight opcodes, slot 0 first.
        /// </summary>
        public byte[] GetAllOpCodes()
        {
            var opcodes = new byte[NUMBER_OF_OPCODES];
            for (var i = 0; i < NUMBER_OF_OPCODES; i++)
            {
                opcodes[i] = (byte)Register.GetBits(RegisterValue, 8 * i, 8);
            }
            return opcodes;
        }
    }
}
