/*
 * Reads the boot flash controller's registers and reports them as individual pass/fail or value
 * tests, each exposed as a property tagged with a PvtAttribute path. A single shared instance,
 * created lazily, holds one PCI configuration accessor. Every getter fetches the current chipset
 * object from PchFactory and reads the hardware again, so nothing is cached between calls.
 * GbE-side checks first find the GbE memory base through GetMbarb, and the FLMSTRn checks read the
 * shared Parameter string, which callers must set before reading them. Driver failures are wrapped
 * in DetectionException, and failed checks raise TestFailureException.
 */
using System;
using System.Linq;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.SPI;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// This class handles all SPI functional tests.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Normally, the SPI is known as the Boot SPI or BIOS SPI.  As of EBG-v0.55.0, GbE has been moved to SPI.
    /// </para>
    /// <para>
    /// Depends on DriverLibAPI.
    /// </para>
    /// </remarks>
    public class SPI
    {
        #region Singleton implementation

        /// <summary>
        /// Lock object that serialises the first creation of the shared instance in Instance.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// PCI configuration space accessor used for the direct GbE and MEI register reads; it is
        /// fixed at construction and shared by every call on the instance.
        /// </summary>
        private readonly IPciExpressCfg _pciExCfg;

        /// <summary>
        /// Used only by Instance, so the normal runtime gets its PCI configuration accessor from
        /// DetectionEngine at the moment the singleton is first built.
        /// </summary>
        private SPI()
        {
            _pciExCfg = DetectionEngine.PciExpressCfg;
        }

        /// <summary>
        /// Lets a caller supply its own PCI configuration accessor; only the configuration reads in
        /// GetMbarb, SpiFlashProtection and TrustedDeviceSetupStatus go through it, while all other
        /// reads still go to the static PchFactory and DetectionEngine.
        /// </summary>
        internal SPI(IDriverLibAPI mockDrv, IPciExpressCfg mockCfg)
        {
            _pciExCfg = mockCfg;
        }

        /// <summary>
        /// Holds the shared instance; it stays null until Instance is first read and is never reset
        /// afterwards.
        /// </summary>
        private static SPI _instance = null;

        /// <summary>
        /// Singleton instance for SPI class.
        /// </summary>
        public static SPI Instance
        {
            get
            {
                // The first null test skips taking the lock once the instance exists. The second
                // test inside the lock stops two threads that both saw null from each building
                // their own instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new SPI();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Test configured parameter.
        /// </summary>
        public string Parameter { get; set; }
        #endregion

        /// <summary>
        /// Field for GbE device number.
        /// </summary>
        private const byte DEVNUM_GBLAN = 25;

        /// <summary>
        /// Tag used by Logging facility.
        /// </summary>
        private const string THIS_MODULE = "SPI";

        /// <summary>
        /// Field for DID register.
        /// </summary>
        private const uint REGOFFSET_DID = 0x02;

        /// <summary>
        /// Field for PCICMD register.
        /// </summary>
        private const uint REGOFFSET_PCICMD = 0x04;

        /// <summary>
        /// Field for MBARB register.
        /// </summary>
        private const uint REGOFFSET_MBARB = 0x14;

        /// <summary>
        /// Field for HFS register.
        /// </summary>
        private const uint REGOFFSET_HFS = 0x40;

        /// <summary>
        /// Field for TDS register.
        /// </summary>
        private const uint REGOFFSET_TDS = 0x4B;

        // FLMSTR2[26:24]=GbE Region Write Access
        /// <summary>
        /// GbE Region Write Access.
        /// </summary>
        private const uint FLMSTR3_GBE = 0x8;

        // FLMSTR2[18:16]= CSME Region Write Access
        /// <summary>
        /// CSME region write access.
        /// </summary>
        private const uint FLMSTR2_CSME = 0x4;

        /// <summary>
        /// Retrieves the message tied to a failure by design on a test unsupported in this platform.
        /// </summary>
        private const string UNSUPPORTED_TEST_MESSAGE = "This test is not supported on this platform";

        #region Method
        /// <summary>
        /// Retrieves the Execute In Place Register address.
        /// </summary>
        /// <returns></returns>
        public uint GetMbarb()
        {
            // Finds the GbE function at device 25, function 0 on the chipset's segment and bus,
            // and returns its MBARB register. It fails if the function is absent, if its memory
            // space is disabled, or if the BAR reads as zero. Every GbE-side getter passes the
            // value it returns to the chipset register readers.
            try
            {
                // Only the segment and bus are taken from the chipset BDF; the device and function
                // numbers are fixed to the GbE location.
                BdfEx chipsetBdf = Chipset.Instance.GetChipsetBdf();
                var gbe = new BdfEx(chipsetBdf.Segment, chipsetBdf.Bus, DEVNUM_GBLAN, 0);

                //If the Intel GBe device does not exist return error status
                if (_pciExCfg.GetPciRegVal16(gbe, REGOFFSET_DID) == 0xFFFF)
                {
                    // A configuration read of 0xFFFF from the device ID offset means no function
                    // answered at that address. The check stops the code from reading the PCI
                    // command register and the BAR of an absent device.
                    throw new DetectionException("GetMbarb, Error: GbE device does not exist.");
                }
                // Masks bit 1 of the PCI command register and shifts it down. For example, 0x0006
                // & 0x2 = 0x2, which shifts to 1 and counts as enabled, while 0x0004 & 0x2 = 0,
                // which shifts to 0 and throws.
                if ((byte)(((_pciExCfg.GetPciRegVal16(gbe, REGOFFSET_PCICMD) & 0x2)) >> 1) == 0x0)
                {
                    throw new DetectionException("GetMbarb, Error: GbE memory space is not enabled.");
                }
                //Read MBARB as indication of the eSPI register base
                uint spiMbarbBar = _pciExCfg.GetPciRegVal32(gbe, REGOFFSET_MBARB);

                // A zero BAR means no base address was assigned, so there is no valid address to
                // pass to the register readers.
                if (spiMbarbBar == 0)
                {
                    throw new DetectionException("GetMbarb, Error: couldn't find MBARB.");
                }
                return spiMbarbBar;
            }
            catch (Exception ex)
            {
                // Every exception raised above, including the DetectionExceptions thrown here, is
                // re-wrapped into a DetectionException. Callers therefore only need to catch
                // DetectionException, which is what the GbE opcode tests below rely on.
                throw new DetectionException("GetMbarb, Error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Retrieves the SPI Base address.
        /// </summary>
        /// <returns>Memory address representing the base address for the SPI.</returns>
        public uint GetSpibarAddress()
        {
            // Asks the current chipset object for the SPI base address on every call; the address
            // is never stored in this class.
            return PchFactory.GetPch().GetSpibarAddress();
        }

        /// <summary>
        /// Passes through to the current chipset object's RCRB lookup without checking the chipset
        /// or wrapping errors.
        /// </summary>
        public uint GetRcrb()
        {
            return PchFactory.GetPch().GetRcrb();
        }
        #endregion

        #region Functional test
        /// <summary>
        /// Retrieves BIOS Flash Region Access Permissions register (BFRAPR).
        /// </summary>
        /// <returns>value.</returns>
        [PvtAttribute("/SPI/BiosFRAP", "Retrieves BIOS Flash Region Access Permissions register")]
        public ulong BiosFrap
        {
            get
            {
                try
                {
                    // Returns the whole BIOS FRAP register; the four BIOS access getters below cut
                    // 8-bit fields out of this same value.
                    return PchFactory.GetPch().GetBiosFrapRegister().RegisterValue;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/BiosFRAP: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Retrieves GbE Flash Region Access Permissions register.
        /// </summary>
        /// <returns>value.</returns>
        [PvtAttribute("/SPI/GbeFRAP", "Retrieves GbE Flash Region Access Permissions register")]
        public ulong GbeFrap
        {
            get
            {
                // GbE flash registers are read only on the six chipset families named in the
                // PchFactory.Is...PCH checks; any other chipset fails with the fixed
                // unsupported-test message before any hardware is touched.
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // GetMbarb supplies the base address, so its DetectionException for a missing
                    // or disabled GbE function passes through unwrapped, and only
                    // DriverLibException from the register read is rewrapped here.
                    return PchFactory.GetPch().GetFrapRegister(GetMbarb()).RegisterValue;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/GbeFRAP: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Retrieves BIOS Hardware Sequencing Flash Status register value.
        /// </summary>
        /// <returns>Register bits 15:0.</returns>
        [PvtAttribute("/SPI/BiosHsfs", "Retrieves BIOS Hardware Sequencing Flash Status")]
        public ulong BiosHsfs
        {
            get
            {
                try
                {
                    // Same register that BiosFlockDn, BiosFdv and GetFdopss read bit fields from;
                    // each of those getters performs its own fresh read.
                    return PchFactory.GetPch().GetBiosHsfs().RegisterValue;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/BiosHsfs: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Retrieves GbE Hardware Sequencing Flash Status register value.
        /// </summary>
        /// <returns>Register bits 15:0.</returns>
        [PvtAttribute("/SPI/GbeHsfs", "Retrieves GbE Hardware Sequencing Flash Status")]
        public ulong GbeHsfs
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // Reads the GbE copy of the hardware sequencing status through the MBARB base;
                    // GbeFlockDn and GbeFdv take single bits from the same register.
                    return PchFactory.GetPch().GetsHsfs(GetMbarb()).RegisterValue;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/GbeHsfs: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Gets Flash Descriptor Security Override (FDOPSS) bit.
        /// </summary>
        /// <returns>1 - True (access disabled), 0 - False (access enabled).</returns>
        [PvtAttribute("/SPI/HSFS/FDOPSS", "Retrieves the Flash Descriptor Override Pin-Strap Status")]
        public bool GetFdopss
        {
            get
            {
                // This getter has no try block, so a driver failure reaches the caller as the raw
                // driver exception rather than a DetectionException.
                return PchFactory.GetPch().GetBiosHsfs().FDOPSS == 0x1;
            }
        }

        /// <summary>
        /// Gets Write Lock Down (WRSDIS) value.
        /// </summary>
        /// <returns>1 or 0.</returns>
        [PvtAttribute("/SPI/HSFSTS/WriteStatusDisable", "Retrieves the Write Status Disable status, 0 or 1")]
        public bool GetSpiHsfsWriteStatusDisable
        {
            get
            {
                // This is the inverse of the GbE gate. The HSFSTS control register read here
                // exists only off the six families listed, so on those six the getter raises
                // TestFailureException instead of DetectionException.
                if (PchFactory.IsPantherPointPCH() || PchFactory.IsCougarPointPCH() ||
                    PchFactory.IsPatsburgPCH() || PchFactory.IsLynxPointPCH() ||
                    PchFactory.IsWellsburgPCH() || PchFactory.IsWildcatPointPCH())
                {
                    throw new TestFailureException("Test unsupported on this platform, invalid register");
                }
                try
                {
                    return PchFactory.GetPch().GetHsfstsCtrlRegister().WRSDIS == 1;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/HSFS/WriteStatusDisable: driver library exception", e);
                }
            }
        }

        [PvtAttribute("/SPI/LVSCC/LVCL", "Retrieves the Vendor Component Lock in the Vendor-Specific Component Capabilities Register for SPI Component 0 register")]
        public bool GetVscc0Vcl
        {
            get
            {
                // The register object is fetched before the platform test. Its concrete type
                // depends on the chipset: the six listed families yield VSCCNRegister and all
                // others yield BiosSfdpnVSCCNRegister, which decides the cast below.
                var register = PchFactory.GetPch().GetVscc0Register();

                if (PchFactory.IsPantherPointPCH() || PchFactory.IsCougarPointPCH()
                || PchFactory.IsPatsburgPCH() || PchFactory.IsLynxPointPCH()
                || PchFactory.IsWellsburgPCH() || PchFactory.IsWildcatPointPCH())
                {
                    return ((VSCCNRegister)register).VendorComponentLock == 0x1ul;
                }
                return ((BiosSfdpnVSCCNRegister)register).VendorComponentLock==0x1ul;

            }
        }

        /// <summary>
        /// Determines whether the Boot BIOS Flash Region Access Permissions register (BFRAPR)
        /// has the Flsh Descriptor Region locked
        /// </summary>
        /// <remarks>The Test case maps FLOCKDN to BIOS HSFS bit 15, but it is defined as BFRAPR[27:20] Flash Desciptor Region access in the EDS</remarks>
        [PvtAttribute("/SPI/FlashLocked", "Determines whether the BIOS FLOCKDN and GbE FLOCKDN are set")]
        public bool SpiFlashLocked
        {
            get
            {
                //Determine if flash is locked based on whether both GBE FLOCKDN bit is locked
                if (PchFactory.IsPantherPointPCH() || PchFactory.IsCougarPointPCH()
                    || PchFactory.IsPatsburgPCH() || PchFactory.IsLynxPointPCH()
                    || PchFactory.IsWellsburgPCH() || PchFactory.IsWildcatPointPCH())
                {
                    // On the six families with a GbE flash controller, both lock bits must be set.
                    // Because && short-circuits, an unlocked BIOS returns false without calling
                    // GetMbarb, while a locked BIOS then requires a reachable GbE function or the
                    // GbE read throws.
                    return (BiosFlockDn && GbeFlockDn);
                }
                else
                {
                    return BiosFlockDn;
                }
            }
        }

        /// <summary>
        /// Gets GbE FLOCKDN - Flash configuration lock-Down (bit 15 of GbE HSFS register) value.
        /// </summary>
        /// <returns>FLOCKDN bit value.</returns>
        [PvtAttribute("/SPI/GbeFlockDn", "Return GbE FLOCKDN bit (GbE HSFS bit 15)")]
        public bool GbeFlockDn
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // True only when the FLOCKDN field of the GbE status register reads exactly 1;
                    // the GbE function must exist and have memory space enabled, or GetMbarb
                    // throws first.
                    return PchFactory.GetPch().GetsHsfs(GetMbarb()).FLOCKDN == 1;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/GbeFlockDn: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Gets Bios FLOCKDN - Flash configuration lock-Down (BIOS HSFS bit 15) value.
        /// </summary>
        /// <returns>FLOCKDN bit value.</returns>
        [PvtAttribute("/SPI/BiosFlockDn", "Return Bios FLOCKDN bit (Bios HSFS bit 15)")]
        public bool BiosFlockDn
        {
            get
            {
                try
                {
                    // Reads BIOS HSFS fresh on each call, so SpiFlashLocked and other callers
                    // always see the current lock state.
                    return PchFactory.GetPch().GetBiosHsfs().FLOCKDN == 1;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/BiosFlockDn: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// This function returns 'Region Limit' value of FREG4 register.
        /// </summary>
        /// <returns>"Region Limit" value</returns>
        [PvtAttribute("/SPI/PDR/RegionLimit", "Retrieves PDR Region Limit from FREG4")]
        public ulong PdrRegionLimit
        {
            get
            {
                try
                {
                    // The FREG4 object's concrete type depends on the chipset family, so the
                    // family test must pick the matching cast. The five families in the
                    // pch.Is...Pch check use FregSunrisePointRegister, and all others use
                    // Freg4Register.
                    var pch = PchFactory.GetPch();
                    var register = pch.GetFreg4Register();
                    if(pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
                    {
                        return ((FregSunrisePointRegister)register).RegionLimit;
                    }
                    return ((Freg4Register)register).RegionLimit;
                    
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/PDR/RegionLimit: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// This function returns 'Region Base' value of FREG4 register.
        /// </summary>
        /// <returns>"Region Base" value</returns>
        [PvtAttribute("/SPI/PDR/RegionBase", "Retrieves PDR Region Base from FREG4")]
        public ulong PdrRegionBase
        {
            get
            {
                try
                {
                    var pch = PchFactory.GetPch();
                    var register = pch.GetFreg4Register();
                    // Uses the same family split as PdrRegionLimit so that base and limit always
                    // come from the same register layout.
                    if (pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
                    {
                        return ((FregSunrisePointRegister)register).RegionBase;
                    }
                    return ((Freg4Register)register).RegionBase;

                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/PDR/RegionBase: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// This function returns an output based on 'RegionLimit' and 'RegionBase'.
        /// </summary>
        /// <returns>"RegionSize" value</returns>
        [PvtAttribute("/SPI/PDR/RegionSize", "Retrieves Region Size based on RegionLimit and RegionBase info")]
        public ulong PdrRegionSize
        {
            get
            {
                // Each mention of PdrRegionBase or PdrRegionLimit re-reads FREG4. Base at or above
                // limit counts as an empty region: base 0x7FFF with limit 0 gives 0. Otherwise the
                // result is limit minus base with no +1, so base 0x200 and limit 0x3FF give 0x1FF.
                if (PdrRegionBase >= PdrRegionLimit)
                {
                    return 0;
                }
                return PdrRegionLimit - PdrRegionBase;
            }
        }

        /// <summary>
        /// This function compares 'RegionSize' to 0x0.
        /// </summary>
        /// <returns>True (if 'RegionSize' was not 0x0), or False</returns>
        [PvtAttribute("/SPI/PDR/RegionIsEnabled", "Region is enabled or disabled based on Region size info")]
        public bool PdrRegionEnabled
        {
            get
            {
                // Any non-zero size from PdrRegionSize counts as enabled, so an unused region
                // whose base is at or above its limit reports false.
                return PdrRegionSize != 0;
            }
        }

        [PvtAttribute("/SPI/EC/RegionIsEnabled", "Region is enabled or disabled based on Region size info")]
        public bool EcRegionEnabled
        {
            get
            {
                try
                {
                    var pch = PchFactory.GetPch();
                    var register = pch.GetFregRegister(pch.REGOFFSET_FREG5);
                    // Reads FREG5 and treats the region as enabled only when its limit is non-zero
                    // and its base is not 0x7FFF; both fields come from the
                    // FregSunrisePointRegister layout.
                    return (((FregSunrisePointRegister)register).RegionLimit != 0 && ((FregSunrisePointRegister)register).RegionBase != 0x7FFF);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/EC/RegionLimit: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Verifying if FLMSTRn region is enabled or not
        /// </summary>
        [PvtAttribute("/SPI/FLMSTRn/RegionIsEnabled", "Verifying if region is enabled for different Flash Descriptor Master Sections")]
        public bool FlmstrRegionIsEnabled
        {
            get
            {
                try
                {
                    // The region number comes from the shared Parameter string, so it must be set
                    // on the singleton before this getter is read. A null or non-numeric value
                    // makes int.Parse throw, and the catch below turns that into a
                    // DetectionException.
                    var pch = PchFactory.GetPch();
                    Register value = null;

                    switch (int.Parse(Parameter))
                    {
                        case 1:
                            value = pch.GetFregRegister(pch.REGOFFSET_FREG1);
                            break;

                        case 2:
                            value = pch.GetFregRegister(pch.REGOFFSET_FREG2);
                            break;

                        case 3:
                            value = pch.GetFregRegister(pch.REGOFFSET_FREG3);
                            break;

                        case 4:
                            value = pch.GetFregRegister(pch.REGOFFSET_FREG4);
                            break;

                        case 5:
                            value = pch.GetFregRegister(pch.REGOFFSET_FREG5);
                            break;

                        case 6:
                            value = pch.GetFregRegister(pch.REGOFFSET_FREG6);
                            break;
                        default:
                            // Numbers outside 1 to 6 throw here; the same outer catch converts
                            // this error into the DetectionException below.
                            throw new Exception("/SPI/FLMSTRn/RegionIsEnabled(n): parameter invalid");
                    }

                    // Uses the same enabled rule as EcRegionEnabled: a non-zero limit and a base
                    // other than 0x7FFF. For example, Parameter "5" gives the same answer as
                    // EcRegionEnabled.
                    return (((FregSunrisePointRegister)value).RegionLimit != 0 && ((FregSunrisePointRegister)value).RegionBase != 0x7FFF);
                }
                catch (Exception e)
                {
                    throw new DetectionException("/SPI/FLMSTRn/RegionIsEnabled(n): Failed to read Spi Master Section", e);
                }
            }
        }
        /// <summary>
        /// Gets BIOS Flash Descriptor valid bit (bit 14 of BIOS HSFS).
        /// </summary>
        /// <returns>FDV bit value (1 = valid descriptor or 0 = invalid descriptor).</returns>
        [PvtAttribute("/SPI/Bios/FDV", "Return Bios FDV (bit 14 of Bios HSFS)")]
        public bool BiosFdv
        {
            get
            {
                try
                {
                    // True only when the FDV field of BIOS HSFS reads 1; any other value,
                    // including a multi-bit read, gives false.
                    return PchFactory.GetPch().GetBiosHsfs().FDV == 1;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Bios/FDV: Failed to retrieve BIOS HSFS register.", e);
                }
            }
        }

        /// <summary>
        /// Gets GbE Flash Descriptor valid bit.
        /// </summary>
        /// <returns>FDV bit value (1 = valid descriptor or 0 = invalid descriptor).</returns>
        [PvtAttribute("/SPI/Gbe/FDV", "Retrieves Flash Descriptor valid bit")]
        public bool GbeFdv
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // Goes through GetMbarb like the other GbE reads, so an absent GbE function
                    // fails the test rather than returning false.
                    return PchFactory.GetPch().GetsHsfs(GetMbarb()).FDV == 1;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Gbe/FDV: Failed to retrieve GbE HSFS register.", e);
                }
            }
        }

        /// <summary>
        /// Gets BIOS Master Write Access Grant to BIOS.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Bios/MasterWriteAccessGrant", "Retrieves BIOS Master Write Access Grant from FRAP")]
        public ulong BiosMasterWriteAccessGrant
        {
            get
            {
                try
                {
                    // Takes the field at bit 24 with width 8 from the low 32 bits of BIOS FRAP.
                    // The read, write and region getters below use positions 16, 8 and 0 with the
                    // same width, splitting the register into four byte fields.
                    return Register.GetBitRange((uint)PchFactory.GetPch().GetBiosFrapRegister().RegisterValue, 24, 8);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Bios/MasterWriteAccessGrant: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Gets BIOS Master Read Access Grant to BIOS.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Bios/MasterReadAccessGrant", "Retrieves BIOS Master Read Access Grant from FRAP")]
        public ulong BiosMasterReadAccessGrant
        {
            get
            {
                try
                {
                    // Same register as BiosMasterWriteAccessGrant; only the field starting at bit
                    // 16 is returned.
                    return Register.GetBitRange((uint)PchFactory.GetPch().GetBiosFrapRegister().RegisterValue, 16, 8);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Bios/MasterReadAccessGrant: Failed to load driver library.", e);
                }
            }
        }

        /// <summary>
        /// Gets BIOS Region Write Access.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Bios/RegionWriteAccess", "Retrieves BIOS Region Write Access")]
        public ulong BiosRegionWriteAccess
        {
            get
            {
                try
                {
                    // Returns the byte field starting at bit 8 of the same BIOS FRAP value.
                    return Register.GetBitRange((uint)PchFactory.GetPch().GetBiosFrapRegister().RegisterValue, 8, 8);

                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Bios/RegionWriteAccess: Failed to retrieve Bios FRAP.", e);
                }
            }
        }

        /// <summary>
        /// Gets BIOS Region Read Access.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Bios/RegionReadAccess", "Retrieves BIOS Region Write Access")]
        public ulong BiosRegionReadAccess
        {
            get
            {
                try
                {
                    // Returns the lowest byte field of BIOS FRAP, using position 0 and width 8.
                    return Register.GetBitRange((uint)PchFactory.GetPch().GetBiosFrapRegister().RegisterValue, 0, 8);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Bios/RegionReadAccess: Failed read BIOS FRAP.", e);
                }
            }
        }

        /// <summary>
        /// Gets GbE Master Write Access Grant to BIOS.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Gbe/MasterWriteAccessGrant", "Retrieves GbE Master Write Access Grant")]
        public ulong MasterWriteAccessGrant
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // The GbE FRAP fields are narrower than the BIOS ones: this takes width 3 at
                    // position 25, and the read grant below takes width 3 at position 17.
                    return Register.GetBitRange(
                        (uint)PchFactory.GetPch().GetFrapRegister(GetMbarb()).RegisterValue, 25, 3);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Gbe/MasterWriteAccessGrant: Failed to read Gbe FRAP.", e);
                }
            }
        }

        /// <summary>
        /// Gets GbE Master Read Access Grant to BIOS.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Gbe/MasterReadAccessGrant", "Retrieves GbE Master Read Access Grant")]
        public ulong MasterReadAccessGrant
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // Same GbE FRAP read as MasterWriteAccessGrant, using the 3-wide field at
                    // position 17.
                    return Register.GetBitRange(
                        (uint)PchFactory.GetPch().GetFrapRegister(GetMbarb()).RegisterValue, 17, 3);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Gbe/MasterReadAccessGrant:  Failed to read Gbe FRAP.", e);
                }
            }
        }

        /// <summary>
        /// Gets GbE Region Write Access.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Gbe/RegionWriteAccess", "Retrieves GbE Region Write Access")]
        public ulong GbeRegionWriteAccess
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // Takes the 4-wide field at position 8 of the GbE FRAP value obtained through
                    // the MBARB base.
                    return Register.GetBitRange(
                        (uint)PchFactory.GetPch().GetFrapRegister(GetMbarb()).RegisterValue, 8, 4);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Gbe/RegionWriteAccess:  Failed to read Gbe FRAP.", e);
                }
            }
        }

        /// <summary>
        /// Gets GbE Region Read Access.
        /// </summary>
        /// <returns></returns>
        [PvtAttribute("/SPI/Gbe/RegionReadAccess", "Retrieves GbE Region Read Access")]
        public ulong GbeRegionReadAccess
        {
            get
            {
                if (!PchFactory.IsPantherPointPCH() && !PchFactory.IsCougarPointPCH() &&
                    !PchFactory.IsPatsburgPCH() && !PchFactory.IsLynxPointPCH() &&
                    !PchFactory.IsWellsburgPCH() && !PchFactory.IsWildcatPointPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                try
                {
                    // Takes the 4-wide field at position 0 of the GbE FRAP value.
                    return Register.GetBitRange(
                        (uint)PchFactory.GetPch().GetFrapRegister(GetMbarb()).RegisterValue, 0, 4);
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("/SPI/Gbe/RegionReadAccess: Failed to read Gbe FRAP.", e);
                }
            }
        }

        /// <summary>
        /// Gets the Flash Soft Strap status.
        /// </summary>
        /// <returns>"true" if Flash Soft Strap is enabled, "false" otherwise.</returns>
        [PvtAttribute("/SPI/FlashProtection", "Returns current state bits of MEI Host Firmware Register")]
        public bool SpiFlashProtection
        {
            get
            {
                try
                {
                    var pch = PchFactory.GetPch();
                    // Addresses the MEI function on the chipset's segment and bus, using the
                    // device number the chipset object reports and function 0.
                    var chipsetBdf = new BdfEx(pch.Bdf.Segment, pch.Bdf.Bus, (byte)pch.MEIDevice, 0x0);
                    // Only the low four bits of the HFS byte are compared with the chipset's
                    // expected value. For example, a byte of 0x45 masks to 0x5, which passes only
                    // if FlashProtectionValue is 5.
                    return (_pciExCfg.GetPciRegVal08(chipsetBdf, REGOFFSET_HFS) & 0x0F) == pch.FlashProtectionValue;
                }
                catch (Exception ex)
                {
                    throw new DetectionException(
                        "/SPI/FlashProtection: Failed to read MEI Host Firmware Register BDF(0,22,0) offset 0x40.", ex);
                }
            }
        }

        /// <summary>
        /// Gets the Trusted Device Setup status
        /// </summary>
        /// <returns>true if Trusted Device Setup is passed, else false.</returns>
        [PvtAttribute("/SPI/TrustedDeviceSetupStatus", "Returns Trusted Device Setup bit from MEI Device #1")]
        public bool TrustedDeviceSetupStatus
        {
            get
            {
                try
                {
                    var pch = PchFactory.GetPch();
                    var chipsetBdf = new BdfEx(pch.Bdf.Segment, pch.Bdf.Bus, (byte)pch.MEIDevice, 0x0);
                    // Tests bit 1 of the byte at offset 0x4B on the same MEI function. For
                    // example, 0x03 & 0x02 = 0x02 returns true, while 0x01 & 0x02 = 0 returns
                    // false.
                    return (_pciExCfg.GetPciRegVal08(chipsetBdf, REGOFFSET_TDS) & 0x02) == 0x02;
                }
                catch (Exception ex)
                {
                    throw new DetectionException(
                        "/SPI/TDSEnabled: Failed to read MEI Register BDF(0,22,0) offset 0x4B.", ex);
                }
            }
        }

        /// <summary>
        /// Verifies status of Top Swap bit .
        /// </summary>
        /// <returns>True if BBS = 1, else False.</returns>
        [PvtAttribute("/SPI/TopSwap/Status", "Retrieves Top Swap Status bit from BIOS Control Register")]
        public bool SpiTopSwapStatus
        {
            get
            {
                try
                {
                    // True only when the TopSwap field of the SPI-side BIOS control register is
                    // exactly 1. Every exception type is wrapped here, not just driver ones.
                    return PchFactory.GetPch().GetBiosSpiControlRegister().TopSwap == 1;
                }
                catch (Exception e)
                {
                    throw new DetectionException("/SPI/TopSwap/Status: Failed retrieve BIOS_CNTL.", e);
                }
            }
        }

        /// <summary>
        /// Gets the status of the BioInterface Lock-down bit register (bit 0 of BIOS_CNTL register).
        /// </summary>
        /// <returns>The status of the BioInterface Lock-down bit register.</returns>
        [PvtAttribute("/SPI/BiosInterface/LockDown", "Retrieves the BIOS Interface Lock-down bit")]
        public bool SpiBiosInterfaceLockdown
        {
            get
            {
                try
                {
                    var pch = PchFactory.GetPch();
                    // On the five families in this check, the lock bit sits in the SPI-side BIOS
                    // control register; on all others, bit 0 of the general control and status
                    // register is tested instead.
                    if(pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
                    {
                        return (pch.GetBiosSpiControlRegister().BiosInterfaceLockDown & 0x01) == 0x01;
                    }
                    return (pch.GetGeneralControlAndStatusRegister().RegisterValue & 0x01) == 0x01;
                }
                catch (DriverLibException e)
                {
                    throw new DetectionException("SPI/BiosInterface/LockDown: Failed to load driver library." + e, e);
                }
            }
        }
        [PvtAttribute("/SPI/SRDL/SetStrapLock", "Retrieves the Set_Strap SRDL lock bit, determining whether SRDL, SRDC, and SRD registers are writeable")]
        public bool SpiSrdlSetStrapLock
        {
            get
            {
                // On the families in this check, the strap lock comes from the chipset's soft
                // reset data lock register. Reads there are not wrapped, so their exceptions reach
                // the caller unchanged.
                var pch = PchFactory.GetPch();
                if (pch.IsLynxPointPch || pch.IsWildcatPointPch ||
                    pch.IsSunrisePointPch || pch.IsKabyPointPch || pch.IsLewisburgPch ||
                    pch.IsWellsburgPch)
                {
                    return pch.GetSoftResetDataLockRegister().SetStrapLock == 0x1;
                }
                else
                {
                    try
                    {
                        // On other families, the lock comes from the power management controller,
                        // which must be visible on the PCI bus; a hidden controller is reported as
                        // a test failure, not a detection error.
                        if(PowerManagementController.Instance.IsPowerManagementControllerHidden)
                        {
                            throw new TestFailureException("Power Management Controller PCIe Device 31, Function 2 is missing or hidden");
                        }
                        return PowerManagementController.Instance.SetStrapMsgLockRegister.SetStrapLock == 0x1;
                    }
                    catch (TestFailureException)
                    {
                        // Rethrown unchanged so that the hidden-controller failure is not
                        // converted by the general handler below.
                        throw;
                    }
                    catch (Exception e)
                    {
                        // Other errors become a DetectionException that carries only the original
                        // message, with no inner exception attached.
                        throw new DetectionException(string.Format("[{0}] Error getting PM Config Register Value: [{1}]", THIS_MODULE, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// This function checks whether the EISS bit of the BIOS_CNTL register is set.
        /// Determination of the flash part in use is first made by comparing the BBS status
        /// in both SPI and LPC (or LPC-emulating) interfaces.  Whichever interface has the BBS bit set
        /// signifies that boot operations are read from that interface, and the interface BIOS_CNTL Register is
        /// read for EISS.  If the BBS status between interfaces does not match, a Warning is logged, and the SPI
        /// interface BBS is used as the default source for EISS, as this default represents the default Hardware condition.
        /// </summary>
        /// <returns>The state of the appropriate BIOS_CNTL register's EISS bit</returns>
        [PvtAttribute("/SPI/BIOSEISS", "Checks the EISS bit of the BIOS_CNTL register.")]
        public bool IsLockedBiosEiss
        {
            get
            {
                // Check for BBS state between both interfaces; SPI interface is used if values don't match
                ulong bbsLpc = PchFactory.GetPch().GetBiosLpcControlRegister().BootBiosStrap;
                ulong bbsSpi = PchFactory.GetPch().GetBiosSpiControlRegister().BootBiosStrap;
                // A mismatch between the two strap copies is only logged, at priority 2. The
                // choice below always follows the SPI-side copy regardless.
                if (bbsLpc != bbsSpi)
                {
                    Logger.Write(
                        "Warning: Boot BIOS Strap (BBS) value mismatch between BIOS Control registers in " +
                        " LPC/eSpi interface (D31:F0) and SPI interface (D31:F5)", THIS_MODULE, 2);
                }
                ulong eiss;
                // Bit 0 of the SPI-side strap selects the interface. For example, bbsSpi 0x2 gives
                // 0 and reads EISS from the SPI register, while 0x1 or 0x3 reads it from the LPC
                // register.
                if ((bbsSpi & 0x01) == 0x0)
                {
                    eiss = PchFactory.GetPch().GetBiosSpiControlRegister().EnableInSmmSts;
                }
                else
                {
                    eiss = PchFactory.GetPch().GetBiosLpcControlRegister().EnableInSmmSts;
                }
                // The getter never returns false: a set bit returns true, and any other value
                // falls through to the TestFailureException naming the interface that was read.
                if (eiss == 1)
                {
                    return eiss == 1;
                }
                // Uses the same bit 0 test as above, so the message always names the register that
                // was actually checked.
                string message = (bbsSpi & 0x01) == 0x0 ? "SPI interface (D31:F5)" : "LPC/eSPI interface (D31:F0)";
                throw new TestFailureException(string.Format("Enable InSMM.STS (EISS) unset in {0}", message));
            }
        }

        /// <summary>
        /// Gets the status of the BIOS Write Enable bit of the BIOS_CNTL register.
        /// </summary>
        /// <returns>The status of the BIOS Write Enable bit of the BIOS_CNTL register.</returns>
        [PvtAttribute("/SPI/BIOSWriteEnable", "Checks the BIOS Write Enable bit of the BIOS_CNTL register.")]
        public bool IsLockedBiosWriteEnable
        {
            get
            {
                // Reads only the LPC-side BIOS control register, and returns true for any
                // WriteProtectDisable value other than 1.
                return PchFactory.GetPch().GetBiosLpcControlRegister().WriteProtectDisable != 0x1;
            }
        }

        /// <summary>
        /// This function checks the BIOS Lock Enable (LE) bit in the BIOS_CNTL register.
        /// </summary>
        [PvtAttribute("/SPI/BIOSLockEnable", "Checks the BIOS Lock Enable bit of the BIOS_CNTL register.")]
        public bool IsLockedBiosLockEnable
        {
            get
            {
                // Both strap copies are read so that a mismatch can be logged; the choice of
                // register below follows the SPI copy alone, as in IsLockedBiosEiss.
                ulong bbsLpc = PchFactory.GetPch().GetBiosLpcControlRegister().BootBiosStrap;
                ulong bbsSpi = PchFactory.GetPch().GetBiosSpiControlRegister().BootBiosStrap;
                if (bbsLpc != bbsSpi)
                {
                    Logger.Write("Warning: Boot BIOS Strap (BBS) value mismatch between BIOS Control registers in " +
                                   " LPC/eSpi interface (D31:F0) and SPI interface (D31:F5)", THIS_MODULE, 2);
                }

                ulong le;
                // Bit 0 of the SPI strap picks the register: clear reads LockEnable from the SPI
                // side, set reads it from the LPC side.
                if ((bbsSpi & 0x01) == 0x0)
                {
                    le = PchFactory.GetPch().GetBiosSpiControlRegister().LockEnable;
                }
                else
                {
                    le = PchFactory.GetPch().GetBiosLpcControlRegister().LockEnable;
                }

                // Like IsLockedBiosEiss, this never returns false; an unset lock raises
                // TestFailureException naming the interface that was checked.
                if (le == 1)
                {
                    return le == 1;
                }
                string message = (bbsSpi & 0x01) == 0x0 ? "SPI interface (D31:F5)" : "LPC/eSPI interface (D31:F0)";
                throw new TestFailureException(string.Format("BIOS Lock Enable unset in {0}", message));
            }
        }

        /// <summary>
        /// This function checks if the Opmenu register contains only safe opcodes
        /// </summary>
        [PvtAttribute("/SPI/SafeOpcodes", "Checks that the SPI Opcode Menu Configuration Register contains only safe op-codes")]
        public bool SpiOpmenuRegOnlyHasSafeOpCodes
        {
            get
            {
                // SpiValidator does the opcode checks against the menu located from the SPI base
                // address looked up at call time.
                return SpiValidator.IsOpmenuRegisterSafelyConfigured(GetSpibarAddress());
            }
        }

        /// <summary>
        /// This function checks if the Gbe Opmenu register contains only safe opcodes.
        /// </summary>
        [PvtAttribute("/SPI/GbeSafeOpcodes", "Checks that the GbE Opcode Menu Configuration Register contains only safe op-codes")]
        public bool GbeOpmenuRegOnlyHasSafeOpCodes
        {
            get
            {
                // The GbE opcode menu tests run only on the three families in this check, a
                // smaller set than the GbE register gate above.
                if (!PchFactory.IsLynxPointPCH() && !PchFactory.IsWildcatPointPCH() && !PchFactory.IsWellsburgPCH())
                {
                    throw  new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                uint mbarb;

                try
                {
                    // Any failure in GetMbarb, including a driver error, arrives here as
                    // DetectionException because GetMbarb wraps everything.
                    mbarb = GetMbarb();
                }
                catch (DetectionException e)
                {
                    //We are likely running on a system that doesnt have a gbe mac (bj/rh,etc)
                    Logger.Write(string.Format("Error getting Mbarb: {0}. No GbE to test, test pass.", e.Message), THIS_MODULE, 3);
                    // A missing or unreachable GbE function counts as a pass for this test: the
                    // error is logged at priority 3 and true is returned.
                    return true;
                }

                return SpiValidator.IsOpmenuRegisterSafelyConfigured(mbarb);
            }
        }

        /// <summary>
        /// This function checks if the SPI opmenu register contains the page program opcode.
        /// </summary>
        [PvtAttribute("/SPI/PageProgramOpcode", "Checks for the existance of the page program opcode (0x2) in the SPI OPMENU register")]
        public bool PageProgramOpcodePresent
        {
            get
            {
                // Looks for SpiValidator's page program opcode in the menu at the current SPI
                // base; the result comes entirely from SpiValidator.
                return SpiValidator.CheckOpmenuForOpcode(SpiValidator.PageProgramOpcode, GetSpibarAddress());
            }
        }

        /// <summary>
        /// This function checks if the Gbe opmenu register contains the page program opcode.
        /// </summary>
        [PvtAttribute("/SPI/GbePageProgramOpcode", "Checks for the existance of the page program opcode (0x2) in the GbE OPMENU register")]
        public bool PageProgramOpcodePresentGbe
        {
            get
            {
                if (!PchFactory.IsLynxPointPCH() && !PchFactory.IsWildcatPointPCH() && !PchFactory.IsWellsburgPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                uint mbarb;

                try
                {
                    mbarb = GetMbarb();
                }
                catch (DetectionException e)
                {
                    //We are likely running on a system that doesnt have a gbe mac (bj/rh,etc)
                    Logger.Write(string.Format("Error getting Mbarb: {0}. No GbE to test, test pass.", e.Message), THIS_MODULE, 3);
                    // Unlike GbeOpmenuRegOnlyHasSafeOpCodes, this getter returns false, not true,
                    // when GetMbarb fails, even though the logged text is the same.
                    return false;
                }

                return SpiValidator.CheckOpmenuForOpcode(SpiValidator.PageProgramOpcode, mbarb);
            }
        }

        /// <summary>
        /// This function checks if the SPI opmenu register contains the 4k subsector erase opcode.
        /// </summary>
        [PvtAttribute("/SPI/FourkSubsectorEraseOpcode", "Checks for the existance of the 4k sub sector erase opcode in the SPI OPMENU register")]
        public bool FourkSubsectorErase
        {
            get
            {
                // Delegates the 4 KB erase opcode search to SpiValidator, using the SPI base
                // address.
                return SpiValidator.CheckOpmenuRegisterForFourKEraseOpcode(GetSpibarAddress());
            }
        }

        /// <summary>
        /// This function checks if the BIOS Opmenu register is all 00's.
        /// If this is the case, the BIOS will not be able to perform SW Sequencing through the BIOS SPI,
        /// where SW seq is required for crisis scenarios.
        /// </summary>
        [PvtAttribute("/SPI/NoSwSeqOpcodes", "Verifies that the 64-bit BIOS SPI Flash Controller's OPMENU register (used for SW Sequencing) is all 00's")]
        public bool NoSwSeqOpcodes
        {
            get
            {
                // Reads the whole opcode menu register once; a value of zero is the only passing
                // result.
                var register = SpiValidator.GetOpMenuRegister(GetSpibarAddress());
                if (register.RegisterValue == 0)
                {
                    return true;
                }

                string output = string.Empty;
                // BitConverter lays the value out lowest byte first, so a menu of 0x0603 is
                // printed as "03 06 00 00 00 00 00 00 ", each byte as two hex digits followed by a
                // space.
                foreach (byte b in BitConverter.GetBytes(register.RegisterValue))
                {
                    output = output + string.Format("{0:X2}", b) + " ";
                }

                // The same text is logged at priority 3 and then carried by the
                // TestFailureException, so the failing bytes show up in both places.
                string message = string.Format("OPMENU register contained register value: " + output);
                Logger.Write(message, THIS_MODULE, 3);
                throw new TestFailureException(message);
            }
        }

        /// <summary>
        /// This function checks if the GbE opmenu register contains the 4k subsector erase opcode.
        /// </summary>
        [PvtAttribute("/SPI/Gbe4kSubsectorEraseOpcode", "Checks for the existance of the 4k sub sector erase opcode in the GbE OPMENU register")]
        public bool GbeFourkSubectorErase
        {
            get
            {
                if (!PchFactory.IsLynxPointPCH() && !PchFactory.IsWildcatPointPCH() && !PchFactory.IsWellsburgPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                uint mbarb;

                try
                {
                    mbarb = GetMbarb();
                }
                catch (DetectionException e)
                {
                    Logger.Write(string.Format("Error getting Mbarb: {0}. No GbE to test, test pass.", e.Message), THIS_MODULE, 3);
                    // Returns false when there is no reachable GbE function, matching the other
                    // GbE opcode presence tests.
                    return false;
                }

                return SpiValidator.CheckOpmenuRegisterForFourKEraseOpcode(mbarb);
            }
        }

        /// <summary>
        /// This function checks if opmenu register contains the Enable QPI opcode.
        /// </summary>
        [PvtAttribute("/SPI/EnableQPIOpcode", "Checks for the existance of the QPI opcode in the SPI OPMENU register")]
        public bool EnableQpiOpcode
        {
            get
            {
                // Checks for SpiValidator's QPI opcode in the SPI-side menu.
                return SpiValidator.CheckOpmenuForOpcode(SpiValidator.QpiOpcode, GetSpibarAddress());
            }
        }

        /// <summary>
        /// This function checks if the Gbe opmenu register contains the Enable QPI opcode.
        /// </summary>
        [PvtAttribute("/SPI/GbeEnableQPIOpcode", "Checks for the existance of the QPI opcode in the GbE OPMENU register")]
        public bool GbeEnableQpiOpcode
        {
            get
            {
                if (!PchFactory.IsLynxPointPCH() && !PchFactory.IsWildcatPointPCH() && !PchFactory.IsWellsburgPCH())
                {
                    throw new DetectionException(UNSUPPORTED_TEST_MESSAGE);
                }

                uint mbarb;

                try
                {
                    mbarb = GetMbarb();
                }
                catch (DetectionException e)
                {
                    //We are likely running on a system that doesnt have a gbe mac (bj/rh,etc)
                    Logger.Write(string.Format("Error getting Mbarb: {0}. No GbE to test, test pass.", e.Message), THIS_MODULE, 3);
                    return false;
                }

                // Checks for the same QPI opcode, but in the menu located through the GbE MBARB
                // base.
                return SpiValidator.CheckOpmenuForOpcode(SpiValidator.QpiOpcode, mbarb);
            }
        }

        [PvtAttribute("/SPI/VendorDevice0", "returns UInt64  with 8-bit manufacturer ID")]
        public ulong VendorDevice0
        {
            get
            {
                // Returns the manufacturer field of the JEDEC data for the first flash component.
                return DetectionEngine.SpiFlashApi.GetDeviceJedecData(PchFactory.GetPch(), FlashComponent.Flash0).Manufacturer;
            }
        }

        [PvtAttribute("/SPI/VendorDevice1", "returns UInt64  with 8-bit manufacturer ID")]
        public ulong VendorDevice1
        {
            get
            {
                var response = DetectionEngine.SpiFlashApi.GetDeviceJedecData(PchFactory.GetPch(), FlashComponent.Flash1);
                // A null response for the second component is reported as 0 instead of as an
                // error, so a single-chip system returns 0 here.
                if (response != null)
                {
                    return response.Manufacturer;
                }
                else
                {
                    return 0x0;
                }
            }
        }

        [PvtAttribute("/SPI/TypeCapacityDevice0", "returns UInt64 with 16 bit Memory Type (15:8) and capacity (7:0)")]
        public ulong TypeCapacityDevice0
        {
            get
            {
                var response = DetectionEngine.SpiFlashApi.GetDeviceJedecData(PchFactory.GetPch(), FlashComponent.Flash0);
                var capacity = (byte)response.Capacity;
                // Puts the memory type in bits 15 to 8 and the capacity in bits 7 to 0. For
                // example, type 0x40 and capacity 0x18 give 0x4018; both are cut to one byte
                // first.
                return (uint)((((byte)response.MemoryType) << 8) | capacity);
            }
        }

        [PvtAttribute("/SPI/TypeCapacityDevice1", "returns UInt64 with 16 bit Memory Type (15:8) and capacity (7:0)")]
        public ulong TypeCapacityDevice1
        {
            get
            {
                var response = DetectionEngine.SpiFlashApi.GetDeviceJedecData(PchFactory.GetPch(), FlashComponent.Flash1);
                if (response != null)
                {
                    var capacity = (byte)response.Capacity;
                    // Same packing as TypeCapacityDevice0; a null response for the second
                    // component gives 0.
                    return (uint)((((byte)response.MemoryType) << 8) | capacity);
                }
                else
                {
                    return 0x0;
                }
            }
        }

        [PvtAttribute("/SPI/Descriptor/InvalidOpcodes", "Checks that the flash image descriptor section is properly populated with invalid Op-codes")]
        public bool CorrectInvalidOpCodes
        {
            get
            {
                // The whole check runs in SpiValidator against the flash descriptor's invalid
                // opcode record.
                return SpiValidator.IsInvalidOpCodesRecordValid();
            }
        }

        /// <summary>
        /// This function returns the number of flash components indicated in the flash descriptor.
        /// </summary>
        /// <returns>SPI/NumberOfFlashDevices</returns>
        [PvtAttribute("/SPI/NumberOfFlashDevices", "Returns number of flash components")]
        public ulong NumberOfFlashDevices
        {
            get
            {
                // The component count comes from the flash API as read through the current chipset
                // object.
                return DetectionEngine.SpiFlashApi.GetNumberOfFlashComponents(PchFactory.GetPch());
            }
        }

        /// <summary>
        /// This functions returns true if a flash device is found to support the read sfdp operation.
        /// </summary>
        /// <returns>True if SFDP is detected</returns>
        [PvtAttribute("/SPI/IsReadSfdpSupported", "Checks whether read SFDP opcode is present in the OPMENU register")]
        public bool IsReadSfdpSupported
        {
            get
            {
                // The result comes entirely from SpiValidator.IsSfdpReadSupported.
                return SpiValidator.IsSfdpReadSupported();
            }
        }
        /// <summary>
        /// This test determines whether any connected flash devices support RPMC.
        /// </summary>
        /// <returns>Return TRUE for at least one flash device, supporting RPMC, FALSE otherwise</returns>
        [PvtAttribute("/SPI/hasRPMCCapability", "Checks whether at least one spi flash device supports RPMC")]
        public bool HasRpmcCapability
        {
            get
            {
                // True when SpiValidator reports RPMC support on at least one attached flash
                // component.
                return SpiValidator.IsRpmcSupported();
            }
        }

        /// <summary>
        /// This function checks for whether there is a valid SFDP Component
        /// Property Parameter Table in SPI Component 0
        /// </summary>
        /// <returns>True on valid Sfdp Table detected, else False</returns>
        [PvtAttribute("/SPI/DetectedValidSFDPDevice0", "Check whether the Flash Controller detects a valid SFDP Component Property Parameter Table in SPI Component 0")]
        public bool DetectedValidSfdpDevice0
        {
            get
            {
                var pch = PchFactory.GetPch();
                var register = pch.GetVscc0Register();
                // The family split here is the five-family set used by the FREG getters, so the
                // VSCC0 register must arrive as BiosSfdpnVSCCNRegister on those five and as
                // VSCCNRegister everywhere else.
                if (pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
                {
                    return ((BiosSfdpnVSCCNRegister)register).ComponentPropertyParameterTableValid == 1;
                }
                return ((VSCCNRegister)register).ComponentPropertyParameterTableValid == 1;
            }
        }

        /// <summary>
        /// This function checks for whether there is a valid SFDP Component
        /// Property Parameter Table in SPI Component 1
        /// </summary>
        /// <returns>True on valid Sfdp Table detected, else False</returns>
        [PvtAttribute("/SPI/DetectedValidSFDPDevice1", "Check whether the Flash Controller detects a valid SFDP Component Property Parameter Table in SPI Component 1")]
        public bool DetectedValidSfdpDevice1
        {
            get
            {
                var pch = PchFactory.GetPch();
                // Same as DetectedValidSfdpDevice0, but reads the VSCC1 register for the second
                // component.
                var register = pch.GetVscc1Register();
                if (pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
                {
                    return ((BiosSfdpnVSCCNRegister)register).ComponentPropertyParameterTableValid == 1;
                }
                return ((VSCCNRegister)register).ComponentPropertyParameterTableValid == 1 ;
            }
        }

        /// <summary>
        /// This function tests the driver's ability to do an 8-bit read of SPI_BAR +0x10
        /// </summary>
        /// <returns>true on success</returns>
        [PvtAttribute("/SPI/DriverMmio8ReadTest", "Driver Test")]
        public bool DriverMmio8ReadTest
        {
            get
            {
                // All four MMIO driver tests use the same address, 0x10 past the SPI base.
                ulong memoryAddress = GetSpibarAddress() + 0x10;
                // The 32-bit read comes first and serves as the reference value; the four byte
                // reads that follow are separate accesses, so a register that changes between them
                // also causes a mismatch.
                uint value = DetectionEngine.Mmio.MMIoRead_32(memoryAddress);
                // Reads each byte at its own address, from offset 0 to offset 3, to compare
                // against the matching byte of the 32-bit result.
                byte result0 = DetectionEngine.Mmio.MMIoRead_8(memoryAddress);
                byte result1 = DetectionEngine.Mmio.MMIoRead_8(memoryAddress + 1);
                byte result2 = DetectionEngine.Mmio.MMIoRead_8(memoryAddress + 2);
                byte result3 = DetectionEngine.Mmio.MMIoRead_8(memoryAddress + 3);

                Logger.Write(string.Format("DriverMmio8ReadTest: SPIBAR+0x10 at address 0x{0:X}: Mmio_32=0x{1:X}, Mmio_8 Reads: " +
                    "SPIBAR+0x10=0x{2:X}, ", memoryAddress, value, result0) +
                    string.Format("SPIBAR+0x11=0x{0:X}, SPIBAR+0x12=0x{1:X}, SPIBAR+0x13=0x{2:X}", result1, result2, result3),
                    "SPI/DriverMmio8ReadTest", 3);

                //Convert the 32-bit value to a 4 byte array in little endian
                var w32ValArray = BitConverter.GetBytes(value);

                //Compare the results of the 4 8-bit reads to the 32-bit read's 4-byte result (Little Endian order)
                if (w32ValArray[0] != result0)
                {
                    // With value 0x44332211, the array holds 0x11, 0x22, 0x33 and 0x44 at indexes
                    // 0 to 3. Each byte read must equal the entry at the same index, and the first
                    // mismatch throws.
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8ReadTest: MMIoRead_8 at address 0x{0:X}, value=0x{1:X} did not match Mmio32 " +
                        "value of 0x{2:X}", memoryAddress, result0, w32ValArray[0]));
                }

                if (w32ValArray[1] != result1)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8ReadTest: MMIoRead_8 at address 0x{0:X}, value=0x{1:X} did not match Mmio32 " +
                        "value of 0x{2:X}", memoryAddress + 1, result1, w32ValArray[1]));
                }

                if (w32ValArray[2] != result2)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8ReadTest: MMIoRead_8 at address 0x{0:X}, value=0x{1:X} did not match Mmio32 " +
                        "value of 0x{2:X}", memoryAddress + 2, result2, w32ValArray[2]));
                }

                if (w32ValArray[3] != result3)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8ReadTest: MMIoRead_8 at address 0x{0:X}, value=0x{1:X} did not match Mmio32 " +
                        "value of 0x{2:X}", memoryAddress + 3, result3, w32ValArray[3]));
                }

                return true;
            }
        }

        /// <summary>
        /// This function tests the driver's ability to do four 8-bit writes of SPI_BAR +0x10
        /// </summary>
        /// <returns>true on success</returns>
        [PvtAttribute("/SPI/DriverMmio8WriteTest", "Driver Test")]

        public bool DriverMmio8WriteTest
        {
            get
            {
                // This test writes to the live register at SPI base + 0x10. The original value is
                // only logged, and nothing here writes it back afterwards.
                ulong memoryAddress = GetSpibarAddress() + 0x10;
                uint value = DetectionEngine.Mmio.MMIoRead_32(memoryAddress);

                Logger.Write(string.Format("DriverMmio8WriteTest: SPIBAR+0x10 at address 0x{0:X}: " +
                    "original value => Mmio_32=0x{1:X}", memoryAddress, value),
                    "SPI/DriverMmio8WriteTest", 3);

                Logger.Write(string.Format("Writing 0x11 to address {0:X}", memoryAddress),
                        "SPI/DriverMmio8WriteTest", 3);
                // The four byte writes go to consecutive addresses in order; together they should
                // form 0x44332211 when read back as one 32-bit value.
                DetectionEngine.Mmio.MMIoWrite_8(memoryAddress, 0x11);

                Logger.Write(string.Format("Writing 0x22 to address {0:X}", memoryAddress + 1),
                        "SPI/DriverMmio8WriteTest", 3);
                DetectionEngine.Mmio.MMIoWrite_8(memoryAddress + 1, 0x22);

                Logger.Write(string.Format("Writing 0x33 to address {0:X}", memoryAddress + 2),
                        "SPI/DriverMmio8WriteTest", 3);
                DetectionEngine.Mmio.MMIoWrite_8(memoryAddress + 2, 0x33);

                Logger.Write(string.Format("Writing 0x44 to address {0:X}", memoryAddress + 3),
                        "SPI/DriverMmio8WriteTest", 3);
                DetectionEngine.Mmio.MMIoWrite_8(memoryAddress + 3, 0x44);

                // Reads the 32-bit value again after the writes, so that each byte can be checked
                // against the byte written to its address.
                value = DetectionEngine.Mmio.MMIoRead_32(memoryAddress);
                Logger.Write(string.Format("DriverMmio8WriteTest: SPIBAR+0x10 at address 0x{0:X}: " +
                    "After 4 8-bit writes => Mmio_32=0x{1:X}", memoryAddress, value),
                    "SPI/DriverMmio8WriteTest", 3);

                //Convert the 32-bit value to a 4 byte array in little endian
                var w32ValArray = BitConverter.GetBytes(value);

                //Compare the written bytes to the 32-bit read's 4-byte result (Little Endian order)
                if (w32ValArray[0] != 0x11)
                {
                    // Index 0 is the lowest address. Any byte the register does not store as
                    // written, such as a read-only bit, fails the test here.
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8WriteTest: MMIoWrite_8 at address {0} failed, value={1} should be 0x11",
                        memoryAddress, w32ValArray[0]));
                }

                if (w32ValArray[1] != 0x22)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8WriteTest: MMIoWrite_8 at address {0} failed, value={1} should be 0x22",
                        memoryAddress + 1, w32ValArray[1]));
                }

                if (w32ValArray[2] != 0x33)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8WriteTest: MMIoWrite_8 at address {0} failed, value={1} should be 0x33",
                        memoryAddress + 2, w32ValArray[2]));
                }

                if (w32ValArray[3] != 0x44)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio8WriteTest: MMIoWrite_8 at address {0} failed, value={1} should be 0x44",
                        memoryAddress + 3, w32ValArray[3]));
                }

                return true;
            }
        }

        /// <summary>
        /// This function tests the driver's ability to do a 16-bit read of SPI_BAR +0x10
        /// </summary>
        /// <returns>true on success</returns>
        [PvtAttribute("/SPI/DriverMmio16ReadTest", "Driver Test")]

        public bool DriverMmio16ReadTest
        {
            get
            {
                // Checks two 16-bit reads against the halves of one 32-bit read of the same
                // address.
                ulong memoryAddress = GetSpibarAddress() + 0x10;
                uint value = DetectionEngine.Mmio.MMIoRead_32(memoryAddress);
                ushort result0 = DetectionEngine.Mmio.MMIoRead_16(memoryAddress);
                ushort result1 = DetectionEngine.Mmio.MMIoRead_16(memoryAddress + 2);

                Logger.Write(string.Format("DriverMmio16ReadTest at address 0x{0:X}: Mmio_32=0x{1:X}, Mmio16(0x{2:X})=0x{3:X}, ",
                    memoryAddress, value, memoryAddress, result0) + string.Format("Mmio16(0x{0:X})=0x{1:X}", memoryAddress + 2, result1),
                    "SPI/DriverMmio16ReadTest", 3);

                // The low half of the 32-bit value must match the read at the base address. For
                // example, value 0x22221111 expects 0x1111 there.
                if ((value & 0xFFFF) != result0)
                {
                    throw new DetectionException(string.Format("SPI/DriverMmio16ReadTest: MMIoRead_16 at address {0}, value={1} did not match " +
                        "Mmio32 value of {2}", memoryAddress, result0, (value & 0xFFFF)));
                }

                // The upper half is shifted down and compared with the read at base + 2. For value
                // 0x22221111 that is 0x2222.
                if (((value & 0xFFFF0000) >> 16) != result1)
                {
                    throw new DetectionException(string.Format("SPI/DriverMmio16ReadTest: MMIoRead_16 at address {0}, value={1} did not match " +
                        "Mmio32 value of {2}", memoryAddress + 2, result1, ((value & 0xFFFF0000) >> 16)));
                }

                return true;
            }
        }

        /// <summary>
        /// This function tests the driver's ability to do a 16-bit write to SPI_BAR +0x10.
        /// </summary>
        /// <returns>true on success</returns>
        [PvtAttribute("/SPI/DriverMmio16WriteTest", "Driver Test")]
        public bool DriverMmio16WriteTest
        {
            get
            {
                // Like the 8-bit write test, this test overwrites SPI base + 0x10 and never
                // restores the original value it logged.
                ulong memoryAddress = GetSpibarAddress() + 0x10;
                uint value = DetectionEngine.Mmio.MMIoRead_32(memoryAddress);

                Logger.Write(string.Format("DriverMmio16WriteTest: SPIBAR+0x10 at address {0:X}: " +
                    "original value => Mmio_32={1:X}", memoryAddress, value), "SPI/DriverMmio16WriteTest", 3);

                Logger.Write(string.Format("Writing 0x1111 to address {0:X}", memoryAddress), "SPI/DriverMmio16WriteTest", 3);
                // The two halves are written separately; read back as one 32-bit value, they
                // should give 0x22221111.
                DetectionEngine.Mmio.MMIoWrite_16(memoryAddress, 0x1111);

                Logger.Write(string.Format("Writing 0x2222 to address {0:X}", memoryAddress + 2), "SPI/DriverMmio16WriteTest", 3);
                DetectionEngine.Mmio.MMIoWrite_16(memoryAddress + 2, 0x2222);

                // Reads back once after both writes; each half is then checked against the value
                // written to it.
                value = DetectionEngine.Mmio.MMIoRead_32(memoryAddress);
                Logger.Write(string.Format("DriverMmio16WriteTest: SPIBAR+0x10 at address 0x{0:X}: " +
                    "After 2 16-bit writes => Mmio_32=0x{1:X}", memoryAddress, value),
                    "SPI/DriverMmio16WriteTest", 3);

                // Checks the low half against the first write, 0x1111 at the base address.
                if ((value & 0xFFFF) != 0x1111)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio16WriteTest: MMIoWrite_16 at address 0x{0:X} failed, value=0x{1:X} should be 0x1111",
                        memoryAddress, value & 0xFFFF));
                }

                if (((value & 0xFFFF0000) >> 16) != 0x2222)
                {
                    throw new DetectionException(string.Format(
                        "SPI/DriverMmio16WriteTest: MMIoWrite_16 at address 0x{0:X} failed, value=0x{1:X} should be 0x2222",
                        memoryAddress, (value & 0xFFFF0000) >> 16));
                }

                return true;
            }
        }

        /// <summary>
        /// Gets GbE Master Read and Write Access Grant to Gbe from FLMSTR3.
        /// </summary>
        /// <returns>Returns FLMSTR3 value</returns>
        [PvtAttribute("/SPI/Gbe/RegionReadWriteAccess", "Verifying GbE read and write access permissions")]
        public ulong GbeRegionReadWriteAccess
        {
            get
            {
                try
                {
                    // The master section is read as raw bytes, and the 32-bit word at byte offset
                    // 8 is returned, the same word that RegionReadWriteAccess returns for
                    // Parameter "3".
                    byte[] result = DetectionEngine.SpiFlashApi.GetSpiMasterSection(PchFactory.GetPch());
                    return BitConverter.ToUInt32(result, 8);
                }
                catch (Exception e)
                {
                    throw new DetectionException("/SPI/Gbe/RegionReadWriteAccess: Failed to read Spi Master Section.", e);
                }
            }
        }

        /// <summary>
        /// Gets CSME Master Read and Write Access Grant to CSME from FLMSTR2.
        /// </summary>
        /// <returns>Returns FLMSTR2 value</returns>
        [PvtAttribute("/SPI/CSME/RegionReadWriteAccess", "Verifying CSME read and write access permissions")]
        public ulong CsmeRegionReadWriteAccess
        {
            get
            {
                try
                {
                    byte[] result = DetectionEngine.SpiFlashApi.GetSpiMasterSection(PchFactory.GetPch());
                    // Returns the 32-bit word at byte offset 4, the same word that
                    // RegionReadWriteAccess returns for Parameter "2".
                    return BitConverter.ToUInt32(result, 4);
                }
                catch (Exception e)
                {
                    throw new DetectionException("/SPI/CSME/RegionReadWriteAccess: Failed to read Spi Master Section.", e);
                }
            }
        }

        /// <summary>
        /// Gets Master Read and Write Access permissions from FLMSTRn.
        /// </summary>
        /// <returns>Returns FLMSTRn value</returns>
        [PvtAttribute("/SPI/FLMSTRn/RegionReadWriteAccess", "Verifying read and write access permissions for different Flash Descriptor Master Sections")]
        public ulong RegionReadWriteAccess
        {
            get
            {
                try
                {
                    byte[] result = DetectionEngine.SpiFlashApi.GetSpiMasterSection(PchFactory.GetPch());
                    // Parameter n picks the little-endian 32-bit word at byte offset 4 times (n
                    // minus 1). For example, "4" reads bytes 12 to 15. A null, non-numeric or
                    // out-of-range Parameter ends in the DetectionException below.
                    switch (int.Parse(Parameter))
                    {
                        case 1:
                            return BitConverter.ToUInt32(result, 0);                           
                        case 2:
                            return BitConverter.ToUInt32(result, 4);
                        case 3:
                            return BitConverter.ToUInt32(result, 8);
                        case 4:
                            return BitConverter.ToUInt32(result, 12);
                        case 5:
                            return BitConverter.ToUInt32(result, 16);
                        case 6:
                            return BitConverter.ToUInt32(result, 20);
                        default:
                            // Numbers outside 1 to 6 are rejected here; the outer catch turns this
                            // error into the DetectionException below.
                            throw new Exception("/SPI/FLMSTRn/RegionReadWriteAccess(n): parameter invalid");
                    }
                    
                }
                catch (Exception e)
                {
                    throw new DetectionException("/SPI/FLMSTRn/RegionReadWriteAccess(n): Failed to read Spi Master Section", e);
                }
            }
        }
        #endregion
    }
}
