/*
 * Declares the PCH's SPI flash controller as the SPI code reaches it: which PCH family this is,
 * where the SPI registers are (SPIBAR), and a read and a write for each SPI register it drives.
 * Implemented by GenericPch and its per-family subclasses; GetNewPchInstance gives a PCH of the
 * same family whose registers are read and written through another MMIO source.
 */
namespace Intel.PVT.Common
{
    public interface IPch
    {
        bool IsSunrisePointPch { get; }

        bool IsLewisburgPch { get; }

        bool IsKabyPointPch { get; }

        bool IsCannonPointPch { get; }

        bool IsCometPointPch { get; }

        /// <summary>
        /// A PCH of the current chipset whose register accesses go through mmioSource
        /// </summary>
        IPch GetNewPchInstance(IMmio mmioSource);

        /// <summary>
        /// The physical base address of the SPI registers
        /// </summary>
        uint GetSpibarAddress();

        HsfsRegister GetBiosHsfs();

        void WriteBiosHsfs(HsfsRegister hsfsReg);

        HsfstsCtrlRegister GetHsfstsCtrlRegister();

        void WriteHsfstsCtrlRegister(HsfstsCtrlRegister hsfstsctrlReg);

        Register GetFAddrRegister();

        void WriteFAddrRegister(Register faddrRegister);

        FdocRegister GetFdocRegister();

        void WriteFdocRegister(FdocRegister fdocReg);

        FdodRegister GetFdodRegister();

        OpmenuRegister GetOpMenuRegister();

        void WriteOpMenuRegister(OpmenuRegister opmenuReg);

        OptypeRegister GetOpTypeRegister();

        void WriteOpTypeRegister(OptypeRegister optypeReg);

        SsfsRegister GetSsfsRegister();

        void WriteSsfsRegister(SsfsRegister ssfsReg);

        SsfcLowRegister GetssfcLowRegister();

        void WriteSsfcLowRegister(SsfcLowRegister ssfcLowReg);

        SsfcHighRegister GetssfcHighRegister();

        void WriteSsfcHighRegister(SsfcHighRegister ssfcHighReg);

        /// <summary>
        /// Reads numOfBytesToRead bytes from the FDATA registers
        /// </summary>
        byte[] ReadFDataRegisters(byte numOfBytesToRead);

        void ClearFDataRegisters();
    }
}
