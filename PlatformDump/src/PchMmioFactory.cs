/*
 * Collects chipset register snapshots as labelled Mmio records for the platform dump.
 * GetPchRegistersForPlatformDump calls one helper per register group: SPIBAR, RCBA, EHCI and xHCI
 * capability registers, TPM, MBARB, TBAR, PCH PCR and power management. It concatenates their
 * lists in that order. Each helper builds its own list and wraps its register reads in try/catch.
 * A failure is logged, and the registers already collected in that group are kept. PCH generation
 * checks decide which groups and registers are read at all.
 */
#region

using System;
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Microsoft.Practices.EnterpriseLibrary.Logging;

#endregion

namespace PlatformDump
{
    public class PchMmioFactory
    {
        /// <summary>
        /// Config-space offset of the USB controller BAR, passed to getHccParams to find the
        /// controller's memory base.
        /// </summary>
        private const uint USBBASE_BAR_OFFSET = 0x10;
        private const uint HCCPARAMS_OFFSET = 0x08;
        private const uint X_HCIHCCPARAMS_OFFSET = 0x10;
        /// <summary>
        /// Bits 15-8 of an xHCI extended capability dword hold the dword offset of the next
        /// capability.
        /// </summary>
        private const uint CAPID_NEXT_PTR_MASK = 0x0000FF00;

        /// <summary>
        /// PCI class, subclass and programming interface used to enumerate xHCI controllers.
        /// </summary>
        private const int LEGACY_EMULATION_DEVICE_CLASS = 0xc;
        private const int LEGACY_EMULATION_SUBCLASS = 0x3;
        private const int LEGACY_XHCI_EMULATION_PROGIF = 0x30;
        private const int REG_OFFSET_TCA1 = 0x50;
        private const string THIS_MODULE = "PlatformDump";

        private const ulong REGOFFSET_TPM_DECODE_AREA = 0xFED40000;
        private const ulong REGOFFSET_TXT_STS_FTIF = 0xFED30800;
        private const uint REGOFFSET_TPM_DID_VID_0 = 0xF00;
        private const uint TPM_REG_MASK_VID = 0x0000FFFF;
        /// <summary>
        /// A vendor ID field that reads all ones is treated as no TPM hardware.
        /// </summary>
        private const int TPM_CONST_HW_DID_NOT_PRESENT = 0xFFFF;

        private const uint TSC_OFFSET = 0x4;
        private const uint TSEL_OFFSET = 0x8;
        private const uint TSMIC_OFFSET = 0xC;
        private const uint TL_OFFSET = 0x40;
        private const uint PHLC_OFFSET = 0x62;
        private const uint PMC_CFG_OFFSET = 0x3318;

        
        
        /// <summary>
        /// Gets a pointer to memory mapped port for the PCH Serial Peripheral Interface Bar Registers base memory address
        /// </summary>
        private static uint Spibar
        {
            
            // Looks up the address again on every access. A DetectionException is logged and
            // turned into 0, which callers treat as no SPIBAR.
            get
            {
                try
                {
                    return PchFactory.GetPch().GetSpibarAddress();

                }
                catch (DetectionException e)
                {
                    Logger.Write("Failed to get SPIBAR: " + e.Message, "SerializableChipsetMMIO", 1);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Gets a pointer to memory mapped port for the Memory base address for all registers for bios controller vscc1, vscc0 
        /// </summary>
        private static uint Mbarb
        {
            // Looks up the address again on every access. A DetectionException is logged and
            // turned into 0, which callers treat as no MBARB.
            get
            {
                try
                {
                    return SPI.Instance.GetMbarb();
                }
                catch (DetectionException e)
                {
                    Logger.Write("Failed to get MBARB: " + e.Message, "SerializableChipsetMMIO", 1);
                    return 0;
                }
            }
        }


        /// <summary>
        /// Returns a list of all chipset registers for platform dump collection
        /// </summary>
        /// <returns></returns>
        public static List<Mmio> GetPchRegistersForPlatformDump()
        {

            // The order of the AddRange calls sets the order of the dump. A group that fails or
            // does not apply adds nothing and does not stop the later groups.
            var registerList = new List<Mmio>();
            registerList.AddRange(GetSpibarBasedRegisters());
            registerList.AddRange(GetRcbaBasedRegisters());
            registerList.AddRange(GetHccparmsRegisters());
            registerList.AddRange(GetxHciHccparmsRegisters());
            registerList.AddRange(GetTpmBasedRegisters());
            registerList.AddRange(GetMbarbBasedRegisters());
            registerList.AddRange(GetTbarBasedRegisters());
            registerList.AddRange(GetPchPcrRegisters());
            registerList.AddRange(GetPwrManagementRegisters());
            return registerList;
        }

        /// <summary>
        /// Gets TPM MMIO registers list
        /// </summary>
        /// <returns>List of TPM MMIO registers</returns>
        private static IEnumerable<Mmio> GetTpmBasedRegisters()
        {
            var tpmRegList = new List<Mmio>();
            try
            {
                // Read in its own try block, so a failure here still lets the TPM vendor ID be
                // captured below.
                var localValue = DetectionEngine.Mmio.MMIoRead_32(REGOFFSET_TXT_STS_FTIF);
                tpmRegList.Add(new Mmio32(REGOFFSET_TXT_STS_FTIF, localValue, "TXT STS FTIF"));
            }
            catch (Exception)
            {
                Logger.Write("Failed to get TXT STS.FTIF register; TPM is not present or enabled", "ChipsetDataDump", 1);
            }
            try
            {
                // The register is read twice, once to test it and once for the stored value. Only
                // the low 16 bits are kept. For example, a raw 0xABCD1234 becomes 0x1234. A result
                // of 0xFFFF adds nothing.
                if ((DetectionEngine.Mmio.MMIoRead_32(REGOFFSET_TPM_DECODE_AREA + REGOFFSET_TPM_DID_VID_0) & TPM_REG_MASK_VID) != TPM_CONST_HW_DID_NOT_PRESENT)
                {

                    tpmRegList.Add(new Mmio32(REGOFFSET_TPM_DECODE_AREA + REGOFFSET_TPM_DID_VID_0, DetectionEngine.Mmio.MMIoRead_32(REGOFFSET_TPM_DECODE_AREA + REGOFFSET_TPM_DID_VID_0) & TPM_REG_MASK_VID, "TPM hardware Vendor ID"));
                }
               

            }
            catch (Exception exception)
            {
                Logger.Write("Failed to capture TPM hardware vendor ID: error= " + exception.Message, "ChipsetDataDump", 1);
            }
  
            return tpmRegList;
        }

        /// <summary>
        /// Gets all rcba based registers
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<Mmio> GetRcbaBasedRegisters()
        {
            var rcbaRegisterList = new List<Mmio>();
            var pch = PchFactory.GetPch();
            try
            {
                // All RCBA registers are addresses relative to this base. Any exception from here
                // on drops the registers not yet added.
                var rcrbBase = SPI.Instance.GetRcrb();
              
                // GCS is recorded only for PCH generations outside this list. Its value comes from
                // the PCH object rather than a direct read.
                if (!pch.IsSunrisePointPch && !pch.IsLewisburgPch && !pch.IsKabyPointPch && !pch.IsCannonPointPch && !pch.IsCometPointPch)
                {
                    rcbaRegisterList.Add(new Mmio32(rcrbBase + pch.REGOFFSET_GCS, (uint)pch.GetGeneralControlAndStatusRegister().RegisterValue, "GCS General Control and Status Register"));
                }
                // The address is RCRB + 0x50, but the value is the one Security.Instance already
                // holds, not a fresh read.
                rcbaRegisterList.Add(new Mmio32(rcrbBase + REG_OFFSET_TCA1, Security.Instance.TCA1Reg, "Chipset Initialization Register 0"));
                if (PchFactory.IsLynxPointPCH() || PchFactory.IsWildcatPointPCH())
                {
                    // PMC_CFG is read directly at RCRB + 0x3318, and only on Lynx Point and
                    // Wildcat Point.
                    rcbaRegisterList.Add(new Mmio32(rcrbBase + PMC_CFG_OFFSET, DetectionEngine.Mmio.MMIoRead_32(rcrbBase + PMC_CFG_OFFSET),
                        string.Format("Power Management Configuration; RCBA + 0x{0:X}", PMC_CFG_OFFSET)));
                }
            }
            catch (Exception)
            {
                Logger.Write("Failed to get RCBA-based Chipset registers; RCBA is not present or enabled", "ChipsetDataDump", 1);
            }
            return rcbaRegisterList;
        }

        /// <summary>
        /// Gets all tbar based registers
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<Mmio> GetTbarBasedRegisters()
        {
            var tbarRegisterList = new List<Mmio>();
            var pch = PchFactory.GetPch();
            // TBAR registers are read only for these generations. Others return an empty list.
            if (pch.IsLynxPointPch || pch.IsWildcatPointPch || pch.IsSunrisePointPch || pch.IsLewisburgPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
            {
                try
                {
                    var tbarbBase = Security.Instance.GetTbarOrTbarb();
                    // Each register is read directly at base + offset. If one read throws, the
                    // ones before it stay in the list and the rest are skipped.
                    tbarRegisterList.Add(new Mmio32(tbarbBase + TSC_OFFSET, DetectionEngine.Mmio.MMIoRead_32(tbarbBase + TSC_OFFSET),
                        string.Format("Thermal Sensor Control; bits 7-0; TBAR + 0x{0:X}", TSC_OFFSET)));
                    tbarRegisterList.Add(new Mmio32(tbarbBase + TSEL_OFFSET, DetectionEngine.Mmio.MMIoRead_32(tbarbBase + TSEL_OFFSET),
                        string.Format("Thermal Sensor Enable and Lock register ; bits 7-0; TBAR + 0x{0:X}", TSEL_OFFSET)));
                    tbarRegisterList.Add(new Mmio32(tbarbBase + TSMIC_OFFSET, DetectionEngine.Mmio.MMIoRead_32(tbarbBase + TSMIC_OFFSET),
                        string.Format("Thermal Sensor SMI Control register; bits 7-0; TBAR + 0x{0:X}", TSMIC_OFFSET)));
                    tbarRegisterList.Add(new Mmio32(tbarbBase + TL_OFFSET, DetectionEngine.Mmio.MMIoRead_32(tbarbBase + TL_OFFSET),
                        string.Format("Throttle Levels register; bits 31-0; TBAR + 0x{0:X}", TL_OFFSET)));
                    tbarRegisterList.Add(new Mmio32(tbarbBase + PHLC_OFFSET, DetectionEngine.Mmio.MMIoRead_32(tbarbBase + PHLC_OFFSET),
                        string.Format("PHL Control Register; bits 7-0; TBAR + 0x{0:X}", PHLC_OFFSET)));
                }
                catch (Exception e)
                {
                    Logger.Write(string.Format("GetTbarBasedRegisters {0}.  Failed to capture TBAR (or TBARB) based registers, address is not present and valid.  {1}",
                        e.GetType().Name, e.Message), "ChipsetMMIO", 1);
                }
            }
            return tbarRegisterList;
        }

        /// <summary>
        /// Gets all mbarb based registers
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<Mmio> GetMbarbBasedRegisters()
        {
            var mbarbRegisterList = new List<Mmio>();
            var pch = PchFactory.GetPch();
            // MBARB registers are read only for generations outside this list.
            if (!pch.IsSunrisePointPch && !pch.IsLewisburgPch && !pch.IsKabyPointPch && !pch.IsCannonPointPch && !pch.IsCometPointPch) 
            {
                try
                {
                    // Each use of Mbarb repeats the lookup, so one call makes several lookups. 0
                    // means it was not found, and nothing is added.
                    if (Mbarb != 0)
                    {
                        mbarbRegisterList.Add(new Mmio32(Mbarb + pch.REGOFFSET_HSFS, (uint)pch.GetsHsfs(Mbarb).RegisterValue,
                            "Hardware Sequencing Flash Status register for the GbE region; bits 15-0"));
                        mbarbRegisterList.Add(new Mmio32(Mbarb + pch.REGOFFSET_FRAP, (uint)pch.GetFrapRegister(Mbarb).RegisterValue,
                            "Flash Regions Access Permissions (FRAP) Register for GbE"));
                        // OPMENU is stored as a 64-bit value, unlike the other 32-bit registers.
                        mbarbRegisterList.Add(new Mmio64(Mbarb + pch.REGOFFSET_OPMENU, pch.GetOpMenuRegister(Mbarb).RegisterValue,
                            string.Format("Opcode Menu Configuration Register for Gbe - MBARB+0x{0:X}", pch.REGOFFSET_OPMENU)));
                      
                    }
                }
                catch (DetectionException e)
                {
                    Logger.Write("Error getting MBARB based registers: " + e.Message, "ChipsetMMIO", 1);
                }
            }
            return mbarbRegisterList;
        }


        /// <summary>
        /// Gets a list of all SPIBAR-based Chipset registers for dump
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<Mmio> GetSpibarBasedRegisters()
        {
            var spiBarRegisterList = new List<Mmio>();
            var pch = PchFactory.GetPch();
            try
            {
                // Every use of Spibar here repeats the lookup. A result of 0 adds nothing, and the
                // list is returned empty.
                if (Spibar != 0)
                {

                    // The generation decides how HSFS is read. These older PCHs use GetBiosHsfs,
                    // and all others use the combined status and control register, at the same
                    // SPIBAR offset.
                    if (PchFactory.IsPantherPointPCH() || PchFactory.IsCougarPointPCH() || PchFactory.IsPatsburgPCH() || PchFactory.IsLynxPointPCH() || PchFactory.IsWellsburgPCH() || PchFactory.IsWildcatPointPCH())
                    {
                        spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_HSFS, (uint)pch.GetBiosHsfs().RegisterValue,
                            "Hardware Sequencing Flash Status (HSFS) register for the BIOS region - SPIBAR + 04h"));
                    }
                    else
                    {
                        spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_HSFS, pch.GetHsfstsCtrlRegister().RegisterValue,
                            "BIOS Hardware Sequencing Flash Status and Control (BIOS_HSFSTS_CTL) - SPIBAR + 04h"));
                    }
                    // Addresses are SPIBAR plus the offsets the PCH object gives. Values come from
                    // its getters rather than direct reads here.
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FRAP, (uint)pch.GetBiosFrapRegister().RegisterValue,
                        "BIOS Flash Regions Access Permissions (FRAP) Register"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FREG1, (uint)pch.GetFregRegister(pch.REGOFFSET_FREG1).RegisterValue,
                        "Flash Region 1 Register FREG1"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FREG2, (uint)pch.GetFregRegister(pch.REGOFFSET_FREG2).RegisterValue,
                        "Flash Region 2 Register FREG2"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FREG3, (uint)pch.GetFregRegister(pch.REGOFFSET_FREG3).RegisterValue,
                        "Flash Region 3 Register FREG3"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FREG4, (uint)pch.GetFregRegister(pch.REGOFFSET_FREG4).RegisterValue,
                        "Flash Region 4 Register FREG4"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FREG5, (uint)pch.GetFregRegister(pch.REGOFFSET_FREG5).RegisterValue,
                        "Flash Region 5 Register FREG5"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_FREG6, (uint)pch.GetFregRegister(pch.REGOFFSET_FREG6).RegisterValue,
                        "Flash Region 6 Register FREG6"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_VSCC0, (uint)pch.GetVscc0Register().RegisterValue,
                        "Vendor-Specific Component Capabilities Register for SPI Component 0"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_VSCC1, (uint)pch.GetVscc1Register().RegisterValue,
                        "Vendor-Specific Component Capabilities Register for SPI Component 1"));
                    spiBarRegisterList.Add(new Mmio32(Spibar + pch.REGOFFSET_SRDL, pch.GetSoftResetDataLockRegister().RegisterValue,
                        "SRDL Soft Reset Data Lock Register"));
                    spiBarRegisterList.Add(new Mmio64(Spibar + pch.REGOFFSET_OPMENU, pch.GetOpMenuRegister().RegisterValue,
                        string.Format("Opcode Menu Configuration Register for BIOS - SPIBAR + {0:X}h", pch.REGOFFSET_OPMENU)));
                     
                }
            }
            catch (DetectionException)
            {
                Logger.Write("Error getting SPIBAR based registers", "ChipsetMMIO", 1);
            }
            return spiBarRegisterList;
        }

        /// <summary>
        /// Gets Host Capability Registers
        /// </summary>
        private static IEnumerable<Mmio> GetHccparmsRegisters()
        {
            var hciRegisterList = new List<Mmio>();
            ulong hciBase = 0;
            try
            {
                // Each EHCI device's HCCPARAMS is recorded at base + 0x08.
                var hciDeviceList = CPU.Instance.GetLegacyEhciDevices();
                foreach (var hcidevice in hciDeviceList)
                {
                    // getHccParams writes the controller's memory base into hciBase through ref.
                    // That value is used for the address label below and is overwritten for each
                    // device.
                    var hccParamsValue = CPU.Instance.getHccParams(hcidevice, USBBASE_BAR_OFFSET, HCCPARAMS_OFFSET,
                        out hciBase);
                    hciRegisterList.Add(new Mmio32(hciBase + HCCPARAMS_OFFSET, hccParamsValue,
                        "EHCI Host Controller Capability Parameters for device with " + BdfStringWithoutCommaorParenthesis(hcidevice.Bdf.AsString())));
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error getting EHCI HCCPARAMS: " + ex.Message, "ChipsetMMIO", 1);
            }
            return hciRegisterList;
        }

        /// <summary>
        /// Gets xHci Host Capability Registers
        /// </summary>
        private static IEnumerable<Mmio> GetxHciHccparmsRegisters()
        {
            var hciRegisterList = new List<Mmio>();
            IList<PciExDevice> deviceList;
            ulong hciBase = 0;
            try
            {
                // Finds xHCI controllers by PCI class 0x0C, subclass 0x03 and programming
                // interface 0x30. Disabled devices are skipped.
                deviceList = DetectionEngine.PciExEnumerator.GetDevices((byte)LEGACY_EMULATION_DEVICE_CLASS, (byte)LEGACY_EMULATION_SUBCLASS, (byte)LEGACY_XHCI_EMULATION_PROGIF);
                Logger.Write("Number of legacy HCI found = " + deviceList.Count, THIS_MODULE, 3);
                foreach (var hciDevice in deviceList)
                {
                    if (hciDevice.IsEnabled)
                    {
                        var hccParamsValue = CPU.Instance.getHccParams(hciDevice, USBBASE_BAR_OFFSET, X_HCIHCCPARAMS_OFFSET,
                            out hciBase);
                        hciRegisterList.Add(new Mmio32(hciBase + X_HCIHCCPARAMS_OFFSET, hccParamsValue,
                            "xHCI Host Controller Capability Parameters for device with " + BdfStringWithoutCommaorParenthesis(hciDevice.Bdf.AsString())));
                        // The extended capability offset is given in dwords, so it is shifted left
                        // by 2 to get bytes. For example, an offset of 0x80 puts the first
                        // capability at hciBase + 0x200.
                        var xecpOffsetValue = CPU.Instance.GetXecpOffset(hciDevice, hccParamsValue);
                        var xecpAddress = hciBase + (xecpOffsetValue << 2);
                        // Walks at most 10 capabilities, which also caps the walk if the next
                        // pointers never reach 0.
                        for (uint id = 0; id < 10; id++)
                        {
                            var xecpValue = DetectionEngine.Mmio.MMIoRead_32(xecpAddress);
                            hciRegisterList.Add(new Mmio32(xecpAddress, xecpValue,
                                "xHCI Extended Capability List " + id + " for device " + BdfStringWithoutCommaorParenthesis(hciDevice.Bdf.AsString())));
                            // The next pointer is relative to the current capability and counted
                            // in dwords. For example, a value of 0x00000401 gives 4, so the next
                            // capability is 16 bytes further on. A pointer of 0 ends the chain.
                            var xcpNextPtr = xecpValue & CAPID_NEXT_PTR_MASK;
                            xcpNextPtr = xcpNextPtr >> 8;
                            if (xcpNextPtr == 0) break;
                            xecpAddress = xecpAddress + (xcpNextPtr << 2);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("Error getting xHCI HCCPARAMS: " + ex.Message, "ChipsetMMIO", 1);
            }
            return hciRegisterList;
        }

        /// <summary>
        /// Removes commas and parenthesis in CSV fields
        /// </summary>
        /// <param name="s">raw string</param>
        /// <returns>normalized string</returns>
        private static string BdfStringWithoutCommaorParenthesis(string s)
        {
             // Makes a BDF string fit in a CSV field. Commas become semicolons, "(" becomes a
             // space and ")" is dropped. For example, "(0,20,0)" becomes " 0;20;0".
             return s.Replace(",", ";").Replace("(", " ").Replace(")", null);
        }

        /// <summary>
        /// Gets PCR registers
        /// </summary>
        /// <returns>List of PCR registers</returns>
        private static IEnumerable<Mmio> GetPchPcrRegisters()
        {
            var memReadValues = new List<Mmio>();
            var pchPcrValidator = new PchPcrValidator();
            // Tries every PCRDeviceType value, each in its own try block, so one failing device is
            // logged and the rest are still read. A single validator instance serves all of them.
            foreach (PCRDeviceType devcieId in Enum.GetValues(typeof(PCRDeviceType)))
            {
                try
                {
                    var regValue = pchPcrValidator.GetPchPcrValue(devcieId);
                    // The address and target register are read from the validator after
                    // GetPchPcrValue, for the same device type.
                    memReadValues.Add(new Mmio32(pchPcrValidator.P2SbRegAddress, (uint)regValue, string.Format("PCH PCR[{0}] + 0x{1:X}", devcieId, pchPcrValidator.TargetRegister)));
                }
                catch (Exception e)
                {
                    Logger.Write("Error getting PchPcr for " + devcieId + " Exception: " + e.Message, "ChipsetMMIO", 1);
                }
            }
            return memReadValues;
        }

        /// <summary>
        /// Gets power management registers
        /// </summary>
        /// <returns>List of power management registers</returns>
        private static IEnumerable<Mmio> GetPwrManagementRegisters()
        {
            var memReadValues = new List<Mmio>();
            var pch = PchFactory.GetPch();
            var pchPwrmCtrl = PowerManagementController.Instance;
            // PMC registers are read only on these four generations.
            if (pch.IsSunrisePointPch || pch.IsKabyPointPch || pch.IsCannonPointPch || pch.IsCometPointPch)
            {
                try
                {
                    // The first two values come from getters. GEN_PMCON_B is read directly at its
                    // address. A failure skips whichever of the three come after it.
                    memReadValues.Add(new Mmio32(Security.Instance.GetPwrmConfigRegister(), (uint)Security.Instance.GetPwrmConfigRegisterValue(), "PMC - Power Management Configuration Register"));
                    memReadValues.Add(new Mmio32(pchPwrmCtrl.SET_STRAP_MSG_LOCK_Address, pchPwrmCtrl.SetStrapMsgLockRegister.RegisterValue,
                        string.Format("PMC - Set_Strap Msg Lock, SSML")));
                    memReadValues.Add(new Mmio32(pchPwrmCtrl.GEN_PMCON_B_Address, DetectionEngine.Mmio.MMIoRead_32(pchPwrmCtrl.GEN_PMCON_B_Address), string.Format("PWRMBASE + 1024h - GEN_PMCON_B, SMI_LOCK")));
                }
                catch (Exception e)
                {
                    Logger.Write("Error getting PMC registers. Exception: " + e.Message, "ChipsetMMIO", 1);
                }
            }
            return memReadValues;
        }


    }
}
