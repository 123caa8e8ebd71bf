/*
 * Hides or unhides the chipset's P2SB sideband device and reports whether it is currently hidden.
 * The device address comes from the caller's segment and bus with fixed device 1Fh and function 1.
 * Hidden state is read through PCI config space, while the hide register is written by MMIO at the
 * host address that the PCIe helper computes. SetP2SBDevicesHideBit calls isP2SBDeviceHidden to
 * confirm that an unhide took effect.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib.PchPcrEntry
{
    public class PchPcrHw
    {
        private const uint P2_SIDEBAR_HIDE_DEVICE_OFFSET = 0xE1; // Hidden P2SB device (1Fh function1 offset E1h)

        private const byte P2_SIDEBAR_DEVICE = 0x1F; // P2 device
        private const byte P2_SIDEBAR_FUNCTION = 0x01; // P2 function

        private const string THIS_MODULE = "PchPcrHW";
        
        private readonly Driver.DriverLib.IDriverLibAPI _driverLib;

        private readonly Intel.PVT.Detection.Platform.PlatformLib.PciExpress.IPciExpressCfg _pciExCfg; // use PciExpressCfg class to handle PCIe operations

        private readonly Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx _p2sbBDF;

        /// <summary>
        /// Only Segment and Bus of chipsetBDF are used; device and function are always replaced
        /// with the P2SB values.
        /// </summary>
        public PchPcrHw(Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx chipsetBDF)
        {
            _driverLib = GetPvtDriverLibLocally();
            _pciExCfg = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.PciExpressCfgHw(Driver.DriverLib.ManagedDriverLib.Instance);
            _p2sbBDF = new Intel.PVT.Detection.Platform.PlatformLib.PciExpress.BdfEx(chipsetBDF.Segment, chipsetBDF.Bus, P2_SIDEBAR_DEVICE, P2_SIDEBAR_FUNCTION);
        }

        /// <summary>
        /// Turns a TypeInitializationException from the driver singleton into DriverLibException,
        /// so a failed driver load surfaces from the constructor as that type.
        /// </summary>
        private Driver.DriverLib.IDriverLibAPI GetPvtDriverLibLocally()
        {
            using (new Tracer("DetectionLibFactory"))
            {
                Driver.DriverLib.IDriverLibAPI driverLib;
                try
                {
                    driverLib = Driver.DriverLib.ManagedDriverLib.Instance;
                }
                catch (TypeInitializationException ex)
                {
                    throw new Intel.PVT.Detection.Driver.DriverLib.DriverLibException("Unable to access driver due to error: " + ex.Message);
                }

                return driverLib;
            }
        }

        public bool isP2SBDeviceHidden()
        {
            // Offset 0 of config space holds the 16-bit vendor ID.
            int venderId = _pciExCfg.GetPciRegVal16(_p2sbBDF, 0x00);
            Logger.Write(string.Format("Vender ID  = 0x{0:X}", venderId), THIS_MODULE, (int)Common.LogLevel.DBG);
            return venderId == 0xFFFF; // if the vendor ID of the P2SB Device is 0xFFFF, the P2SB device is hidden. 
        }

        public bool SetP2SBDevicesHideBit(Intel.PVT.Common.HideAction hideAction)
        {
            try
            {
                // Get the Host Absolute address of the 0x1F1 register
                ulong host0x1f1Register = _pciExCfg.GetHostAbsoluteAddressForPciExDevice(_p2sbBDF, P2_SIDEBAR_HIDE_DEVICE_OFFSET);
                _driverLib.MMIoWrite_8(host0x1f1Register, (byte)hideAction);

                // The register is read back after the write; a different value means the write did
                // not stick, so the method returns false without the unhide check below.
                if(_driverLib.MMIoRead_8(host0x1f1Register) != (byte)hideAction)
                {
                    Logger.Write(string.Format(THIS_MODULE + ": Unable to set the P2SB Devices hide bit to {0}. MMIoWrite_8 at address 0x{1:X} failed.", (byte)hideAction, host0x1f1Register), THIS_MODULE, (int)Common.LogLevel.DBG);
                    return false;
                }

                // For an unhide, a written bit is not enough: if config space still reads as
                // absent, the device does not exist here, so the register is set back and false is
                // returned.
                if (hideAction == Intel.PVT.Common.HideAction.UnHide && this.isP2SBDeviceHidden())
                {
                    _driverLib.MMIoWrite_8(host0x1f1Register, 0xFF); // restore hide bit to default value
                    Logger.Write("P2SB pci config space does not exist on this system.");
                    return false;
                }

                Logger.Write(THIS_MODULE + ": Unhiding P2SB Devices was successful", THIS_MODULE, (int)Common.LogLevel.DBG);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the address lookup or the MMIO calls becomes false, so
                // callers cannot tell a driver error from a rejected write.
                Logger.Write(string.Format(THIS_MODULE + ": Setting the P2SB Devices hide bit to {0} failed with exception: {1}", (byte)hideAction, ex), THIS_MODULE, (int)Common.LogLevel.DBG);
                return false;
            }
        }
    }
}
