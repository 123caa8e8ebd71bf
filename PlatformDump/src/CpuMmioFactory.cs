/*
 * Builds a list of processor register records for a platform dump, choosing which registers to
 * read from the detected processor family on CPU.Instance. Client families get VT-d BAR values,
 * their capability registers and MCHBAR-relative registers, each gathered by a private helper.
 * Server families get VT-d capability registers from every matching PCI Express device. Any family
 * then gets SMRR, EMRR/PRMRR and MAD entries, gated by MSR and family checks. Errors are caught at
 * several levels and logged, so the caller always receives a list, possibly partial or empty.
 */
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using System;
using System.Collections.Generic;

namespace PlatformDump
{
    /// <summary>
    /// Holds no instance state: every member is static or constant. Reads go through the
    /// CPU.Instance, Security.Instance and DetectionEngine singletons, so results depend on
    /// detection having already populated them.
    /// </summary>
    public class CpuMmioFactory
    {
        /// <summary>
        /// Offsets from a VT-d engine base address. Each isoch offset is the matching non-isoch
        /// offset plus 0x1000, for example 0x08 + 0x1000 = 0x1008.
        /// </summary>
        const UInt32 CAPABILITY_REG_OFFSET = 0x08;
        const UInt32 EXTENDED_CAPABILITY_REG_OFFSET = 0x10;
        const UInt32 ISOCH_CAPABILITY_REG_OFFSET = 0x1008;
        const UInt32 ISOCH_EXTENDED_CAPABILITY_REG_OFFSET = 0x1010;
        const UInt32 INTEL_VENDORID = 0x8086;
        /// <summary>
        /// Each server family in the second branch of GetCpuRegistersForPlatformDump maps to one of
        /// these device IDs, which are used to find the VT-d configuration devices on the PCI
        /// Express bus.
        /// </summary>
        const UInt32 SANDYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x3C28;
        const UInt32 IVYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x0E28;
        const UInt32 HASWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x2F28;
        const UInt32 BROADWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x6F28;
        const UInt32 SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x2024;
        const UInt32 CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID = 0x2034;

        /// <summary>
        /// Offsets added to CPU.Instance.MCHBARAddress in GetMchbarBasedRegisters; MCARBLCK_SKYLAKE
        /// takes the place of MCARBLCK on the later client families.
        /// </summary>
        const UInt32 MC_LOCK = 0x50FC;//MCHBAR Offset
        const UInt32 DMIVCLIM = 0x7000;//MCHBAR Offset
        const UInt32 CRDTLCK = 0x77FC;//MCHBAR Offset
        const UInt32 MCARBLCK = 0x7FFC;//MCHBAR Offset
        const UInt32 MCARBLCK_SKYLAKE = 0x7BFC;//MCHBAR Offset
        const UInt32 REQLIM = 0x6800;//MCHBAR Offset
        const UInt32 UMAGFXCTL = 0x6020;//MCHBAR Offset
        const UInt32 VTDTRKLCK = 0x63FC;//MCHBAR Offset
        const UInt32 PAVPMSGOFFST = 0x5500;//MCHBAR Offset
        const UInt32 GDXCBAR = 0x5420;//MCHBAR Offset
        const UInt32 EDRAMBAR = 0x5408;//MCHBAR Offset
        const UInt32 MAD0BAR = 0x5004;//MCHBAR Offset
        const UInt32 MAD1BAR = 0x5008;//MCHBAR Offset
        const UInt32 CH0DIMMBAR = 0x500C;//MCHBAR Offset
        const UInt32 CH1DIMMBAR = 0x5010;//MCHBAR Offset

        /// <summary>
        /// Returns records in a fixed order: family-specific VT-d entries first, then SMRR,
        /// EMRR/PRMRR and MAD. An exception escaping any step ends collection, and the records
        /// gathered so far are returned.
        /// </summary>
        public static List<Mmio> GetCpuRegistersForPlatformDump()
        {
            List<Mmio> mmios = new List<Mmio>();

            try
            {

                // Client families; the server families are handled in the else-if branch, and a
                // processor in neither branch still reaches the SMRR, EMRR and MAD checks below.
                if (CPU.Instance.IsSandyBridge || CPU.Instance.IsIvyBridge || CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell || CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                {
                    // The BAR register values themselves come from CPU.Instance. They are recorded
                    // at their configuration offsets without a read here.
                    mmios.Add(new Mmio64(CPU.Instance.GetGFXVTBarOffset(), CPU.Instance.GFXVTBAR, "VT-d base address register GFXVTBAR"));

                    mmios.Add(new Mmio64(CPU.Instance.GetVTDPVC0BarOffset(), CPU.Instance.VTDPVC0BAR, "VTDPVC0BAR"));

                    // Each helper catches and logs its own failure, so one failing helper does not
                    // stop the other helper or the blocks after it.
                    mmios.AddRange(GetGfxVtdCapabilitiesRegisters());

                    mmios.AddRange(GetVTDPVC0CapabilitiesRegisters());

                    // Same list as the outer check minus SandyBridge, so SandyBridge gets no
                    // MCHBAR-based registers.
                    if (CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell || CPU.Instance.IsIvyBridge || CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                    {
                        mmios.AddRange(GetMchbarBasedRegisters());

                    }

                    if (CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                    {
                        // ARCHDIS entries are added only for engines whose BAR is enabled. Their
                        // address and value are both taken from CPU.Instance properties.
                        if (CPU.Instance.IsGFXVTBarEnabled)
                        {
                            mmios.Add(new Mmio32(CPU.Instance.Engine1ARCHDISAddress, CPU.Instance.Engine1ARCHDISValue, "GFX VT-d engine ARCHDIS register at GFXVTBAR + 0xFF0"));
                        }

                        if (CPU.Instance.IsVTDPVC0BarEnabled)
                        {
                            mmios.Add(new Mmio32(CPU.Instance.Engine2ARCHDISAddress, CPU.Instance.Engine2ARCHDISValue, "VTDPVC0 VT-d engine ARCHDIS register at VTDPVC0BAR + 0xFF0"));
                        }
                    }
                }
                else if (CPU.Instance.IsJaketown || CPU.Instance.IsIvyTown || CPU.Instance.IsHaswellEP || CPU.Instance.IsBroadwellEP || CPU.Instance.IsSkylakeSP || CPU.Instance.IsCascadeLakeSp)
                {
                    // The else-if condition guarantees one of the branches below sets this, so it
                    // never stays 0.
                    UInt32 coreDevid = 0;

                    if (CPU.Instance.IsJaketown) { coreDevid = SANDYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID; }
                    else if (CPU.Instance.IsIvyTown) { coreDevid = IVYBRIDGE_EP_MMAP_VTD_CONFIG_REGS_DEVICEID; }
                    else if (CPU.Instance.IsHaswellEP) { coreDevid = HASWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID; }
                    else if (CPU.Instance.IsBroadwellEP) { coreDevid = BROADWELL_EP_MMAP_VTD_CONFIG_REGS_DEVICEID; }
                    else if (CPU.Instance.IsSkylakeSP) { coreDevid = SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID; }
                    else if (CPU.Instance.IsCascadeLakeSp) { coreDevid = CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID; }

                    var devList = DetectionEngine.PciExEnumerator.FindDevices(dev => dev.VendorID == INTEL_VENDORID && dev.DeviceID == coreDevid) as List<PciExDevice>;
                    // Whichever of SkylakeSP or CascadeLakeSp is detected, devices with both
                    // device IDs are collected, so systems reporting either ID are covered.
                    if (CPU.Instance.IsSkylakeSP)
                    {
                        devList.AddRange(DetectionEngine.PciExEnumerator.FindDevices(dev => dev.VendorID == INTEL_VENDORID && dev.DeviceID == CASCADE_LAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID));
                    }
                    else if (CPU.Instance.IsCascadeLakeSp)
                    {
                        devList.AddRange(DetectionEngine.PciExEnumerator.FindDevices(dev => dev.VendorID == INTEL_VENDORID && dev.DeviceID == SKYLAKE_SP_MMAP_VTD_CONFIG_REGS_DEVICEID));
                    }

                    // Tags the four records of each device with the same index: the first device
                    // found gets 0, the next gets 1, and so on.
                    UInt32 regionIdx = 0;
                    foreach (var d in devList)
                    {
                        // The engine base comes from the device's segment and bus. With a base of
                        // 0x1000, the reads below go to 0x1008, 0x1010, 0x2008 and 0x2010.
                        ulong vtbarAddr = CPU.Instance.GetVtbarAddress(d.Bdf.Segment, d.Bdf.Bus);

                        // The read is a constructor argument, so a throwing read adds nothing for
                        // that register. The exception reaches the outer catch and ends the whole
                        // dump, including later devices and the SMRR/EMRR/MAD entries.
                        mmios.Add(new Mmio64(vtbarAddr + CAPABILITY_REG_OFFSET, DetectionEngine.Mmio.MMIoRead_64(vtbarAddr + CAPABILITY_REG_OFFSET), "VTD0_CAP NonIsoch VT-d engine capability register ", regionIdx));

                        mmios.Add(new Mmio64(vtbarAddr + EXTENDED_CAPABILITY_REG_OFFSET, DetectionEngine.Mmio.MMIoRead_64(vtbarAddr + EXTENDED_CAPABILITY_REG_OFFSET), "VTD0_CAP NonIsoch VT-d engine extended capability register ", regionIdx));

                        mmios.Add(new Mmio64(vtbarAddr + ISOCH_CAPABILITY_REG_OFFSET, DetectionEngine.Mmio.MMIoRead_64(vtbarAddr + ISOCH_CAPABILITY_REG_OFFSET), "VTD0_CAP Isoch VT-d engine capability register", regionIdx));

                        mmios.Add(new Mmio64(vtbarAddr + ISOCH_EXTENDED_CAPABILITY_REG_OFFSET, DetectionEngine.Mmio.MMIoRead_64(vtbarAddr + ISOCH_EXTENDED_CAPABILITY_REG_OFFSET), "VTD0_CAP Isoch VT-d engine extended capability register", regionIdx));

                        regionIdx++;
                    }
                }

                // Runs only when both SMRR MSRs are defined, independent of the family branches
                // above.
                if (CPU.Instance.IsMsrDefined(CPU.MSR_0x1F2_SMRR_PHYSBASE) && CPU.Instance.IsMsrDefined(CPU.MSR_0x1F3_SMRR_PHYSMASK))
                {
                    UInt64 smrrBaseAddr = Security.Instance.GetSmrrBaseAddr();
                    UInt32 smrrData = 0;
                    string capResult = null;
                    try
                    {
                        // Rejects a base of 0 or UInt32.MaxValue before touching memory. The throw
                        // is caught just below, so it becomes a recorded error rather than a read.
                        if (smrrBaseAddr == 0 || smrrBaseAddr == UInt32.MaxValue)
                        {
                            throw new DetectionException(string.Format("CpuMMIO PlatformDump failure: Trying to get SMRR at address 0x{0:X}", smrrBaseAddr));
                        }

                        smrrData = DetectionEngine.Mmio.MMIoRead_32(smrrBaseAddr);
                    }
                    catch (Exception ex)
                    {
                        // Category "PlatformDump", priority 3. The full exception text is logged,
                        // while only ex.Message is kept with the record.
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                            string.Format("Error capturing CPU MMIO register, SMRR, error= {0}, inner ex = {1}", ex, ex.InnerException == null ? "" : ex.InnerException.Message),
                            "PlatformDump", 3);

                        capResult = ex.Message;
                    }

                    // Added on both success and failure. On failure the value is 0 and capResult
                    // holds the error message; on success capResult stays null.
                    mmios.Add(new Mmio32(smrrBaseAddr, smrrData, "SMRR Base Address", null, capResult));
                }

                // Same guarded read-and-record pattern as SMRR, gated on the two EMRR MSRs.
                if (CPU.Instance.IsMsrDefined(CPU.MSR_0x1F4_EMRR_PHYSBASE) && CPU.Instance.IsMsrDefined(CPU.MSR_0x1F5_EMRR_PHYSMASK))
                {
                    UInt64 emrrBaseAddr = Security.Instance.GetEmrrBaseAddr();
                    UInt32 emrrData = 0;
                    string capResult = null;
                    try
                    {
                        if (emrrBaseAddr == 0 || emrrBaseAddr == UInt32.MaxValue)
                        {
                            throw new DetectionException(string.Format("CpuMMIO PlatformDump failure: Trying to get EMRR at address 0x{0:X}", emrrBaseAddr));
                        }

                        emrrData = DetectionEngine.Mmio.MMIoRead_32(emrrBaseAddr);
                    }
                    catch (Exception ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                            string.Format("Error capturing CPU MMIO register, EMRR, error= {0}, inner ex = {1}", ex, ex.InnerException == null ? "" : ex.InnerException.Message),
                            "PlatformDump", 3);

                        capResult = ex.Message;
                    }

                    // The address and value are identical in both branches; only the label
                    // differs. Broadwell and Haswell call it EMRR, and every other family PRMRR.
                    if (CPU.Instance.IsBroadwell || CPU.Instance.IsHaswell)
                    {
                        mmios.Add(new Mmio32(emrrBaseAddr, emrrData, "EMRR Base Address", null, capResult));
                    }
                    else
                    {
                        mmios.Add(new Mmio32(emrrBaseAddr, emrrData, "PRMRR Base Address", null, capResult));

                    }
                }

                if (CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell || CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                {
                    // The MAD register sits at a fixed offset from MCHBAR, so a zero MCHBAR yields
                    // just that offset and passes the zero check.
                    UInt64 madAddr = CPU.Instance.MCHBARAddress + Intel.PVT.Common.MadHaswellRegister.RegisterOffset;
                    UInt32 madData = 0;
                    string capResult = null;
                    try
                    {
                        if (madAddr == 0 || madAddr == UInt32.MaxValue)
                        {
                            throw new DetectionException(string.Format("CpuMMIO PlatformDump failure: Trying to get MAD Address decoder Channel configuration register at address 0x{0:X}", madAddr));
                        }

                        madData = DetectionEngine.Mmio.MMIoRead_32(madAddr);
                    }
                    catch (Exception ex)
                    {
                        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                            string.Format("Error capturing CPU MMIO register, MAD Address decoder Channel configuration register, error= {0}, inner ex = {1}", ex, ex.InnerException == null ? "" : ex.InnerException.Message),
                            "PlatformDump", 3);

                        capResult = ex.Message;
                    }

                    mmios.Add(new Mmio32(madAddr, madData, "MAD Address decoder Channel configuration register", null, capResult));
                }

            }
            catch (Exception ex)
            {
                // Last-resort handler: anything not caught by an inner block ends collection here,
                // and the partly filled list is still returned.
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                                    string.Format("Error capturing CPU MMIO registers, error= {0}, inner ex = {1}", ex, ex.InnerException == null ? "" : ex.InnerException.Message),
                                    "PlatformDump", 3);
            }

            // Never null; empty when no family or MSR check matched or the first step threw.
            return mmios;
        }

        /// <summary>
        /// Reads 32-bit registers at fixed MCHBAR offsets and labels each as "MCHBAR +
        /// 0x&lt;offset&gt;", for example MC_LOCK gives "MCHBAR + 0x50FC". Reads run in sequence
        /// inside one try, so a failing read drops it and every later register. If the DMIVCLIM
        /// read throws, only the MC_LOCK record is returned.
        /// </summary>
        private static IEnumerable<Mmio> GetMchbarBasedRegisters()
        {
            List<Mmio> mmios = new List<Mmio>();

            try
            {
                ulong baseAddr = (ulong)CPU.Instance.MCHBARAddress;

                mmios.Add(new Mmio32(baseAddr + MC_LOCK, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MC_LOCK), string.Format("MCHBAR + 0x{0:X}", MC_LOCK)));

                mmios.Add(new Mmio32(baseAddr + DMIVCLIM, DetectionEngine.Mmio.MMIoRead_32(baseAddr + DMIVCLIM), string.Format("MCHBAR + 0x{0:X}", DMIVCLIM)));

                mmios.Add(new Mmio32(baseAddr + CRDTLCK, DetectionEngine.Mmio.MMIoRead_32(baseAddr + CRDTLCK), string.Format("MCHBAR + 0x{0:X}", CRDTLCK)));

                // Exactly one of the two MCARBLCK offsets is read, chosen by family.
                if (CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                {
                    mmios.Add(new Mmio32(baseAddr + MCARBLCK_SKYLAKE, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MCARBLCK_SKYLAKE), string.Format("MCHBAR + 0x{0:X}", MCARBLCK_SKYLAKE)));
                }
                else
                {
                    mmios.Add(new Mmio32(baseAddr + MCARBLCK, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MCARBLCK), string.Format("MCHBAR + 0x{0:X}", MCARBLCK)));
                }

                mmios.Add(new Mmio32(baseAddr + REQLIM, DetectionEngine.Mmio.MMIoRead_32(baseAddr + REQLIM), string.Format("MCHBAR + 0x{0:X}", REQLIM)));

                mmios.Add(new Mmio32(baseAddr + UMAGFXCTL, DetectionEngine.Mmio.MMIoRead_32(baseAddr + UMAGFXCTL), string.Format("MCHBAR + 0x{0:X}", UMAGFXCTL)));

                mmios.Add(new Mmio32(baseAddr + VTDTRKLCK, DetectionEngine.Mmio.MMIoRead_32(baseAddr + VTDTRKLCK), string.Format("MCHBAR + 0x{0:X}", VTDTRKLCK)));

                mmios.Add(new Mmio32(baseAddr + PAVPMSGOFFST, DetectionEngine.Mmio.MMIoRead_32(baseAddr + PAVPMSGOFFST), string.Format("MCHBAR + 0x{0:X}", PAVPMSGOFFST)));

                ///////////////////////////////////
                // Ivy Bridge, Haswell and Broadwell specific
                ///////////////////////////////////
                if (CPU.Instance.IsIvyBridge || CPU.Instance.IsHaswell || CPU.Instance.IsBroadwell)
                {
                    // The family lists of this block and the next do not overlap, so MAD0BAR and
                    // MAD1BAR are read at most once. Only the later families also get the
                    // per-channel DIMM registers.
                    mmios.Add(new Mmio32(baseAddr + MAD0BAR, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MAD0BAR), string.Format("MCHBAR + 0x{0:X}", MAD0BAR)));

                    mmios.Add(new Mmio32(baseAddr + MAD1BAR, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MAD1BAR), string.Format("MCHBAR + 0x{0:X}", MAD1BAR)));
                }

                ///////////////////////////////////
                // Skylake specific
                ///////////////////////////////////
                if (CPU.Instance.IsSkylake || CPU.Instance.IsKabyLake || CPU.Instance.IsCoffeeLake || CPU.Instance.IsWhiskeyLake || CPU.Instance.IsAmberLake || CPU.Instance.IsCometLake)
                {
                    mmios.Add(new Mmio32(baseAddr + MAD0BAR, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MAD0BAR), string.Format("MCHBAR + 0x{0:X}", MAD0BAR)));

                    mmios.Add(new Mmio32(baseAddr + MAD1BAR, DetectionEngine.Mmio.MMIoRead_32(baseAddr + MAD1BAR), string.Format("MCHBAR + 0x{0:X}", MAD1BAR)));

                    mmios.Add(new Mmio32(baseAddr + (UInt32)CH0DIMMBAR, DetectionEngine.Mmio.MMIoRead_32(baseAddr + CH0DIMMBAR), string.Format("MCHBAR + 0x{0:X}", CH0DIMMBAR)));

                    mmios.Add(new Mmio32(baseAddr + (UInt32)CH1DIMMBAR, DetectionEngine.Mmio.MMIoRead_32(baseAddr + CH1DIMMBAR), string.Format("MCHBAR + 0x{0:X}", CH1DIMMBAR)));
                }

                // Read for every family that reaches this helper, after the family-specific
                // blocks. An earlier failure therefore skips them too.
                mmios.Add(new Mmio64(baseAddr + GDXCBAR, DetectionEngine.Mmio.MMIoRead_64(baseAddr + GDXCBAR), string.Format("MCHBAR + 0x{0:X}", GDXCBAR)));

                mmios.Add(new Mmio64(baseAddr + EDRAMBAR, DetectionEngine.Mmio.MMIoRead_64(baseAddr + EDRAMBAR), string.Format("MCHBAR + 0x{0:X}", EDRAMBAR)));
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                                    string.Format("Error capturing MCHBAR based CPU MMIO registers, error= {0}", ex),
                                    "PlatformDump", 3);
            }

            return mmios;
        }

        /// <summary>
        /// Reads the capability and extended capability registers of the VTDPVC0 engine from
        /// CPU.Instance.VTDPVC0BARAddress. If the first read throws, the list comes back empty; if
        /// the second throws, it holds one record.
        /// </summary>
        private static IEnumerable<Mmio> GetVTDPVC0CapabilitiesRegisters()
        {
            List<Mmio> mmios = new List<Mmio>();

            try
            {
                ulong usVTDPVC0BarAddr = CPU.Instance.VTDPVC0BARAddress;

                ulong vtdPvc0CapRegisterAddr = usVTDPVC0BarAddr + CAPABILITY_REG_OFFSET;

                mmios.Add(new Mmio64(vtdPvc0CapRegisterAddr, DetectionEngine.Mmio.MMIoRead_64(vtdPvc0CapRegisterAddr), "PVC0 VT-d engine capability register"));

                ulong vtdPvc0ExtCapRegisterAddr = usVTDPVC0BarAddr + 0x10;

                mmios.Add(new Mmio64(vtdPvc0ExtCapRegisterAddr, DetectionEngine.Mmio.MMIoRead_64(vtdPvc0ExtCapRegisterAddr), "PVC0 VT-d Engine Extended Capability Register"));
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                                    string.Format("Error capturing VTDPVC0Bar based CPU MMIO registers, error= {0}", ex),
                                    "PlatformDump", 3);
            }

            return mmios;
        }

        /// <summary>
        /// Same two-register pattern as GetVTDPVC0CapabilitiesRegisters, but based on
        /// CPU.Instance.GFXVTBARAddress and using both offset constants.
        /// </summary>
        private static IEnumerable<Mmio> GetGfxVtdCapabilitiesRegisters()
        {
            List<Mmio> mmios = new List<Mmio>();

            try
            {
                ulong usGfxVtBarAddr = CPU.Instance.GFXVTBARAddress;

                ulong gfxCapRegisterAddr = usGfxVtBarAddr + CAPABILITY_REG_OFFSET;

                mmios.Add(new Mmio64(gfxCapRegisterAddr, DetectionEngine.Mmio.MMIoRead_64(gfxCapRegisterAddr), "GFX VT-d engine capability register"));

                ulong gfxExtCapRegisterAddr = usGfxVtBarAddr + EXTENDED_CAPABILITY_REG_OFFSET;

                mmios.Add(new Mmio64(gfxExtCapRegisterAddr, DetectionEngine.Mmio.MMIoRead_64(gfxExtCapRegisterAddr), "GFX Engine Extended Capability Register"));
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one logs only the exception message and writes
                // under category "CpuMmioFactory". Log filters on "PlatformDump" will not show it.
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
                                    string.Format("Error capturing IsGFXVTBar based CPU MMIO registers, error= {0}", ex.Message),
                                    "CpuMmioFactory", 3);
            }

            return mmios;
        }
    }


}
