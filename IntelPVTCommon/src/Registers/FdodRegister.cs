/*
 * FDOD, the flash descriptor observability data register (SPIBAR + B4h): the descriptor dword
 * that FDOC currently selects.
 */
namespace Intel.PVT.Common
{
    public class FdodRegister : Register
    {
        public FdodRegister(uint value) : base(value)
        {
        }
    }
}
