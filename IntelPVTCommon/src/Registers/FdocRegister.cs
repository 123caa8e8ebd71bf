/*
 * FDOC, the flash descriptor observability control register (SPIBAR + B0h). It selects which
 * dword of the flash descriptor FDOD returns: a section (FDSS) and a dword index within it (FDSI).
 */
namespace Intel.PVT.Common
{
    public class FdocRegister : Register
    {
        public FdocRegister(uint value) : base(value)
        {
        }

        /// <summary>
        /// Flash descriptor section index, bits 11:2: the dword within the section.
        /// </summary>
        public ulong FDSI
        {
            get { return GetField(2, 10); }
            set { SetField(2, 10, value); }
        }

        /// <summary>
        /// Flash descriptor section select, bits 14:12: 0 descriptor map, 1 component, 2 region,
        /// 3 master, 4 PCH soft straps.
        /// </summary>
        public ulong FDSS
        {
            get { return GetField(12, 3); }
            set { SetField(12, 3, value); }
        }
    }
}
