/*
 * Declares the contract for enumerating PCI Express devices and querying the resulting set.
 * Enumerate builds the device list, ReEnumerate clears it and enumerates again, and Flush drops
 * the configured devices. Lookups come in several forms: lists filtered by predicate, by vendor,
 * device and subsystem, by class bytes, or by a device ID range, and single devices found by BDF
 * or by IDs. The two three-argument GetDevices overloads differ only in their nullable parameter
 * types, ushort? versus byte?. A call that passes literal nulls for every argument therefore needs
 * casts to choose one, or it will not compile.
 */
using System;
using System.Collections.Generic;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Common.Exceptions.Driver;
using Intel.PVT.Common;
using Intel.PVT.Common.Interfaces;
using Intel.PVT.Common.Utilities;

namespace Intel.PVT.Detection.Platform.PlatformLib.PciExpress
{
    /// <summary>
    /// Provides an IRL PCIEx enumerator
    /// </summary>
    public interface IPciExEnumerator
    {
        /// <summary>
        /// Enumerates available pciex devices
        /// </summary>
        /// <returns></returns>
        List<PciExDevice> Enumerate();

        /// <summary>
        /// Clears current device list and does an enumerate again
        /// </summary>
        List<PciExDevice> ReEnumerate();

        /// <summary>
        /// Findes a list of PciDevices agaisnt a given predicate
        /// </summary>
        /// <param name="predicate">Provided the fileterign predicate</param>
        /// <returns></returns>
        IList<PciExDevice> FindDevices(Predicate<PciExDevice> predicate);

        /// <summary>
        /// Get the list of devices that are currently managed
        /// </summary>
        /// <returns></returns>
        IList<PciExDevice> GetDevices();

        /// <summary>
        /// Get the enabled devices
        /// </summary>
        /// <returns></returns>
        IList<PciExDevice> GetEnabledDevices();

        /// <summary>
        /// Find devices based on the information passed. Null values for any parameter
        /// will be ignored
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="deviceId"></param>
        /// <param name="subFunc"></param>
        /// <returns></returns>
        IList<PciExDevice> GetDevices(ushort? vendorId, ushort? deviceId, ushort? subFunc);

        /// <summary>
        /// Find devices based on the information passed.
        /// can match on class code sub class and prog if
        /// </summary>
        /// <param name="classCode"></param>
        /// <param name="subClass"></param>
        /// <param name="progIf"></param>
        /// <returns></returns>
        IList<PciExDevice> GetDevices(byte? classCode, byte? subClass, byte? progIf);

        /// <summary>
        /// Get the PciDevice for a given BDF value
        /// </summary>
        /// <param name="bdf"></param>
        /// <returns></returns>
        PciExDevice FindDevice(BdfEx bdf);

        /// <summary>
        /// Searches the Pci device in vendorId (0 to 0xFFFF) and  device ID (0 to 0xFFFF)
        /// </summary>
        PciExDevice FindDevice(ushort venderID, ushort deviceID);

        /// <summary>
        /// Adds a uint class code to the vendor and device match; unlike GetDevices(byte?, byte?,
        /// byte?), the class code here is one value rather than separate bytes, and the result is a
        /// single device rather than a list.
        /// </summary>
        PciExDevice FindDevice(ushort venderID, ushort deviceID, uint classCode);

        /// <summary>
        /// Matches both the vendorID and deviceID
        /// as defined in Pci 3.0
        /// </summary>
        /// <param name="venderID"></param>
        /// <param name="deviceID"></param>
        /// <returns></returns>
        PciExDevice FindPciDevice(ushort venderID, ushort deviceID, ushort subSystemId);
       
        /// <summary>
        /// Get a list of devices in a range [minDeviceID, MaxDeviceId)
        /// </summary>
        /// <param name="vendorId"></param>
        /// <param name="minDeviceID"></param>
        /// <param name="maxDeviceID"></param>
        /// <returns></returns>
        IList<PciExDevice> GetDevicesInRange(ushort vendorId, ushort minDeviceID, ushort maxDeviceID, bool enabledOnly);

        /// <summary>
        /// Get assm tables maintained by PCIEx
        /// </summary>
        /// <returns></returns>
        IList<byte[]> GetPciDataTables(ICpu cpu);

        /// <summary>
        /// Flushes the configured devices
        /// </summary>
        void Flush();

        /// <summary>
        /// gets the RCRB base
        /// </summary>
        /// <returns></returns>
        uint GetRCRB();
    }
}
