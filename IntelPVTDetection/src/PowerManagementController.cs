/*
 * The PCH power management controller (PMC) at device 31, function 2 on the PCH bus. It reports
 * whether that function is hidden (its vendor ID reads all ones) and the addresses of the PMC
 * registers that the Security, SPI and memory-range checks and the platform dump read under
 * PWRMBASE: GEN_PMCON_B at +1024h and Set_Strap Msg Lock (SSML) at +104Ch. PWRMBASE is read from
 * the function's configuration space at the offset of the PCH family. Nothing is cached: each
 * property reads again through DetectionEngine, so the one shared instance follows the simulation
 * or hardware source in use.
 */
using Intel.PVT.Common;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.PowerMgmtCtrlr;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// Singleton access to the power management controller's location and registers
    /// </summary>
    public sealed class PowerManagementController : IPowerMgmtCtrlrApi
    {
        private const string THIS_MODULE = "PowerManagementController";

        private const byte PMC_DEVICE = 0x1F;
        private const byte PMC_FUNCTION = 0x02;

        /// <summary>
        /// PWRMBASE offset in D31:F2, 0x48, or 0x10 on Cannon Point and Comet Point (the offsets
        /// Security.GetPwrmConfigRegister reads); the mask clears the BAR's low attribute bits.
        /// </summary>
        private const uint REGOFFSET_PWRMBASE = 0x48;
        private const uint REGOFFSET_PWRMBASE_CANNON_POINT = 0x10;
        private const uint PWRMBASE_MASK = 0xFFFFF000;

        private const ulong PWRM_OFFSET_GEN_PMCON_B = 0x1024;
        private const ulong PWRM_OFFSET_SSML = 0x104C;

        private static readonly object SyncRoot = new object();
        private static PowerManagementController _instance;

        private PowerManagementController()
        {
        }

        /// <summary>
        /// The shared instance, created on first use
        /// </summary>
        public static PowerManagementController Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new PowerManagementController();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Device 31, function 2 in the PCH's segment and bus
        /// </summary>
        public BdfEx PowerManagementControllerBdf
        {
            get
            {
                BdfEx pchBdf = PchFactory.GetPch().Bdf;
                return new BdfEx(pchBdf.Segment, pchBdf.Bus, PMC_DEVICE, PMC_FUNCTION);
            }
        }

        /// <summary>
        /// True when the function's vendor ID reads 0xFFFF, i.e. it is hidden or absent
        /// </summary>
        public bool IsPowerManagementControllerHidden
        {
            get
            {
                using (new Tracer(THIS_MODULE))
                {
                    ushort vendorId = DetectionEngine.PciExpressCfg.GetPciRegVal16(PowerManagementControllerBdf, 0x00);
                    Logger.Write(string.Format("PMC vendor ID = 0x{0:X}", vendorId), THIS_MODULE, (int)LogLevel.DBG);
                    return vendorId == PciExDevice.INVALID_PCI_VENDOR_ID;
                }
            }
        }

        /// <summary>
        /// PWRMBASE, the base of the PMC's memory-mapped registers
        /// </summary>
        private ulong PwrmBase
        {
            get
            {
                GenericPch pch = PchFactory.GetPch();
                uint offset = pch.IsCannonPointPch || pch.IsCometPointPch ? REGOFFSET_PWRMBASE_CANNON_POINT : REGOFFSET_PWRMBASE;
                return DetectionEngine.PciExpressCfg.GetPciRegVal32(PowerManagementControllerBdf, offset) & PWRMBASE_MASK;
            }
        }

        /// <summary>
        /// Address of GEN_PMCON_B (ACPI base lock, SMI lock), PWRMBASE + 1024h
        /// </summary>
        public ulong GEN_PMCON_B_Address
        {
            get { return PwrmBase + PWRM_OFFSET_GEN_PMCON_B; }
        }

        /// <summary>
        /// Address of Set_Strap Msg Lock (SSML), PWRMBASE + 104Ch
        /// </summary>
        public ulong SET_STRAP_MSG_LOCK_Address
        {
            get { return PwrmBase + PWRM_OFFSET_SSML; }
        }

        /// <summary>
        /// SSML as read now. Its bit 0 is the Set_Strap Lock, as in the SPI controller's SRDL, so it
        /// is read into the same register class.
        /// </summary>
        public SoftResetDataLockRegister SetStrapMsgLockRegister
        {
            get { return new SoftResetDataLockRegister(DetectionEngine.Mmio.MMIoRead_32(SET_STRAP_MSG_LOCK_Address)); }
        }
    }
}
