using Intel.PVT.Common;
using Xunit;

namespace Intel.PVT.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void GetBitRangeTakesStartThenWidth()
        {
            // BIOS FRAP byte fields and a 3-bit GbE FRAP field, as SPI.cs reads them.
            Assert.Equal(0x12ul, Register.GetBitRange(0x12345678, 24, 8));
            Assert.Equal(0x78ul, Register.GetBitRange(0x12345678, 0, 8));
            Assert.Equal(0x1ul, Register.GetBitRange(0x12345678, 25, 3));
        }

        [Fact]
        public void HsfstsCtrlFieldsDecodeAndSettingOneKeepsTheOtherBits()
        {
            // FSMIE (31), FDBC = 3Fh, FLOCKDN (15), WRSDIS (11), SCIP (5), AEL (2), FDONE (0).
            var reg = new HsfstsCtrlRegister(0xBF008825);
            Assert.Equal(1ul, reg.FDONE);
            Assert.Equal(0ul, reg.FCERR);
            Assert.Equal(1ul, reg.AEL);
            Assert.Equal(1ul, reg.SCIP);
            Assert.Equal(1ul, reg.WRSDIS);

            reg.FCYCLE = 6;
            reg.FDBC = 2;
            reg.FGO = 1;

            Assert.Equal(0x820D8825u, reg.RegisterValue);
        }
    }
}
