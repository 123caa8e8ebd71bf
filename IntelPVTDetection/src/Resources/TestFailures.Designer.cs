/*
 * The class of the test-failure messages (TestFailures.resx beside this file, embedded as
 * Intel.PVT.Detection.Resources.TestFailures), in the shape the resource designer generates. Each
 * string is the text of a TestFailureException or DetectionException thrown by a detection
 * category; the numbered placeholders are the values its callers pass to string.Format.
 */
using System.Globalization;
using System.Resources;

namespace Intel.PVT.Detection.Resources
{
    internal class TestFailures
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal TestFailures()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Intel.PVT.Detection.Resources.TestFailures", typeof(TestFailures).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up a localized string similar to: An ATSR device scope on the chipset's bus ends at device {0}, a PCH root port (device 28), which an ATSR must not list.
        /// </summary>
        internal static string ATSR_SBDF_MatchPCH
        {
            get { return ResourceManager.GetString("ATSR_SBDF_MatchPCH", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: BIOS has not locked IA32_FEATURE_CONTROL (lock bit clear), so VT-x is not set up, on.
        /// </summary>
        internal static string BIOSCapable_Test_Failed
        {
            get { return ResourceManager.GetString("BIOSCapable_Test_Failed", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: BIOS has not enabled VMX, inside or outside SMX, in IA32_FEATURE_CONTROL on.
        /// </summary>
        internal static string BIOSEnabled_Test_Failed
        {
            get { return ResourceManager.GetString("BIOSEnabled_Test_Failed", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A device scope starts at bus {0}, outside the bus range {1} to {2} that the MCFG table gives for segment {3}.
        /// </summary>
        internal static string BusNumberIsInvalidForSegmentError
        {
            get { return ResourceManager.GetString("BusNumberIsInvalidForSegmentError", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Device {0} is not in the segment of the DRHD at its VTBAR (DRHD segment {1}).
        /// </summary>
        internal static string CPUSegmentNotMatchingPCIConfig
        {
            get { return ResourceManager.GetString("CPUSegmentNotMatchingPCIConfig", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Device {0} has no PCI capability list.
        /// </summary>
        internal static string CapabilityListDoesNotExist
        {
            get { return ResourceManager.GetString("CapabilityListDoesNotExist", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No suitable DRHD covers the DMA engine at {0}.
        /// </summary>
        internal static string DMA_Engine_Inappropriate_DRHD
        {
            get { return ResourceManager.GetString("DMA_Engine_Inappropriate_DRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No DRHD has the VT-d base address 0x{0:X} of the default (include-all) engine.
        /// </summary>
        internal static string DefaultDRHDMissing
        {
            get { return ResourceManager.GetString("DefaultDRHDMissing", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: ATSR structures are present, but no DRHD reports Device-TLB support in its extended capability register.
        /// </summary>
        internal static string DeviceIOTLBNotSupportedError
        {
            get { return ResourceManager.GetString("DeviceIOTLBNotSupportedError", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An IOAPIC device scope is not in the DRHD at its VTBAR 0x{0:X}; it is listed in the DRHD at 0x{1:X}.
        /// </summary>
        internal static string DeviceScopeNotInRightDRHD
        {
            get { return ResourceManager.GetString("DeviceScopeNotInRightDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An ATSR device scope is not of the PCI sub-hierarchy type.
        /// </summary>
        internal static string DeviceScopeTypeNotSubhierarchy
        {
            get { return ResourceManager.GetString("DeviceScopeTypeNotSubhierarchy", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Device {0} named by an ATSR device scope is not a PCI Express root port.
        /// </summary>
        internal static string DeviceTypeNotRootPort
        {
            get { return ResourceManager.GetString("DeviceTypeNotRootPort", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: MCHBAR is not enabled.
        /// </summary>
        internal static string DisabledMCHBAR
        {
            get { return ResourceManager.GetString("DisabledMCHBAR", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: GFXVTBAR 0x{0:X} is enabled, but no DRHD has that base address.
        /// </summary>
        internal static string EnabledGFXVTDBARNoDRHD
        {
            get { return ResourceManager.GetString("EnabledGFXVTDBARNoDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: VTBAR 0x{0:X} of device {1} is enabled, but no DRHD has that base address.
        /// </summary>
        internal static string EnabledVTBARNoDRHD
        {
            get { return ResourceManager.GetString("EnabledVTBARNoDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: GFXVTBAR is not enabled.
        /// </summary>
        internal static string GFXVTBARNotEnabled
        {
            get { return ResourceManager.GetString("GFXVTBARNotEnabled", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The DMAR host address width {2} exceeds the maximum guest address width {1} of DRHD number {0}.
        /// </summary>
        internal static string HAWExceedsMGAW
        {
            get { return ResourceManager.GetString("HAWExceedsMGAW", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The DMAR host address width {0} exceeds the smallest processor physical address width {1}.
        /// </summary>
        internal static string HAWExceedsPAW
        {
            get { return ResourceManager.GetString("HAWExceedsPAW", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The host physical address width {0} reported by the chipset is smaller than the DMAR host address width {1}.
        /// </summary>
        internal static string HPAExceedsHAW
        {
            get { return ResourceManager.GetString("HPAExceedsHAW", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The HPET at {0} named in the {1} table was not found among the DMAR devices.
        /// </summary>
        internal static string HPETNotFound
        {
            get { return ResourceManager.GetString("HPETNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The HPET at {0} named in the {1} table is not an HPET of the LPC device, or is listed twice.
        /// </summary>
        internal static string HPETNotInLPC
        {
            get { return ResourceManager.GetString("HPETNotInLPC", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Integrated graphics device {0} is not covered by the graphics DRHD alone.
        /// </summary>
        internal static string IGFXInWrongDRHD
        {
            get { return ResourceManager.GetString("IGFXInWrongDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: IOAPICs listed in the MADT have no DRHD device scope: {0}.
        /// </summary>
        internal static string IOAPICFromMADTNotFound
        {
            get { return ResourceManager.GetString("IOAPICFromMADTNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The IOAPIC with ID 0x{0:X} in a DRHD device scope is not listed in the MADT.
        /// </summary>
        internal static string IOAPICNotFoundInMADT
        {
            get { return ResourceManager.GetString("IOAPICNotFoundInMADT", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An ANDD structure has non-zero reserved fields: {0}, {1}, {2}.
        /// </summary>
        internal static string InvalidAnddReservedField
        {
            get { return ResourceManager.GetString("InvalidAnddReservedField", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An ATSR structure has a non-zero reserved field: {0}.
        /// </summary>
        internal static string InvalidAtsrReservedField
        {
            get { return ResourceManager.GetString("InvalidAtsrReservedField", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An RMRR device scope names a device of class {0:X2}h, subclass {1:X2}h, interface {2:X2}h at {3}, which is not a USB, integrated graphics or Thunderbolt controller.
        /// </summary>
        internal static string InvalidControllerType
        {
            get { return ResourceManager.GetString("InvalidControllerType", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The include-all DRHD at 0x{0:X} must not list a {1} device scope.
        /// </summary>
        internal static string InvalidDeviceScopeInDRHD
        {
            get { return ResourceManager.GetString("InvalidDeviceScopeInDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The DMAR table header has non-zero reserved bytes: {0}.
        /// </summary>
        internal static string InvalidDmarReservedField
        {
            get { return ResourceManager.GetString("InvalidDmarReservedField", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A DRHD structure has a non-zero reserved field: {0}.
        /// </summary>
        internal static string InvalidDrhdReservedField
        {
            get { return ResourceManager.GetString("InvalidDrhdReservedField", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: MCHBAR value 0x{0:X} is not valid.
        /// </summary>
        internal static string InvalidMCHBAR
        {
            get { return ResourceManager.GetString("InvalidMCHBAR", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The graphics DRHD has the include-all flag set; it must list its devices.
        /// </summary>
        internal static string InvalidPciAllSetting
        {
            get { return ResourceManager.GetString("InvalidPciAllSetting", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The RMRR device scope {0} does not match exactly one enumerated PCI device.
        /// </summary>
        internal static string InvalidPciInfoCount
        {
            get { return ResourceManager.GetString("InvalidPciInfoCount", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An RHSA structure has a non-zero reserved field: {0}.
        /// </summary>
        internal static string InvalidRhsaReservedField
        {
            get { return ResourceManager.GetString("InvalidRhsaReservedField", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An RMRR structure has a non-zero reserved field: {0}.
        /// </summary>
        internal static string InvalidRmrrReservedField
        {
            get { return ResourceManager.GetString("InvalidRmrrReservedField", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Interrupt remapping is enabled, but the LPC HPET at {0} has no DMAR device scope.
        /// </summary>
        internal static string LPCHPETNotFound
        {
            get { return ResourceManager.GetString("LPCHPETNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The HPET at {0} named in the {2} table matches {1} DMAR devices; it must match one.
        /// </summary>
        internal static string MultipleHPETFound
        {
            get { return ResourceManager.GetString("MultipleHPETFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The IOAPIC with ID 0x{0:X} is listed in more than one DRHD device scope.
        /// </summary>
        internal static string MultipleIOAPICListingsFound
        {
            get { return ResourceManager.GetString("MultipleIOAPICListingsFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: More than one integrated graphics device was found ({0} PCI devices checked).
        /// </summary>
        internal static string MutipleGraphicsDevicesFound
        {
            get { return ResourceManager.GetString("MutipleGraphicsDevicesFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No processor has a valid, enabled VTBAR.
        /// </summary>
        internal static string NoProcessorHasValidEnabledVTBAR
        {
            get { return ResourceManager.GetString("NoProcessorHasValidEnabledVTBAR", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: PCI device {0} is not covered by the right DRHD: it is in the graphics DRHD, or missing from the default one.
        /// </summary>
        internal static string PciInWrongDRHD
        {
            get { return ResourceManager.GetString("PciInWrongDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No suitable DRHD covers the root port at {0}.
        /// </summary>
        internal static string RootPortDevice_Inappropriate_DRHD
        {
            get { return ResourceManager.GetString("RootPortDevice_Inappropriate_DRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An ATSR in the chipset's segment has the include-all flag set.
        /// </summary>
        internal static string SegmentNumberMatchPCHSegment
        {
            get { return ResourceManager.GetString("SegmentNumberMatchPCHSegment", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The Intel Smart Connect Always Updated registry value does not exist.
        /// </summary>
        internal static string SmartConnectAlwaysUpdateDoesNotExists
        {
            get { return ResourceManager.GetString("SmartConnectAlwaysUpdateDoesNotExists", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No TPM ACPI table (TCPA or TPM2) was found.
        /// </summary>
        internal static string TPMDetectionError_AcpiTableNotFound
        {
            get { return ResourceManager.GetString("TPMDetectionError_AcpiTableNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A TPM 1.2 query was made, but only a TPM 2.0 driver is loaded.
        /// </summary>
        internal static string TPMDetectionError_Tpm12PathNotValid
        {
            get { return ResourceManager.GetString("TPMDetectionError_Tpm12PathNotValid", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A TPM 2.0 query was made, but only a TPM 1.2 driver is loaded.
        /// </summary>
        internal static string TPMDetectionError_Tpm2PathNotValid
        {
            get { return ResourceManager.GetString("TPMDetectionError_Tpm2PathNotValid", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Communication with the TPM failed.
        /// </summary>
        internal static string TPMDetectionError_TpmCommunicationError
        {
            get { return ResourceManager.GetString("TPMDetectionError_TpmCommunicationError", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The TPM is disabled.
        /// </summary>
        internal static string TPMDetectionError_TpmDisabled
        {
            get { return ResourceManager.GetString("TPMDetectionError_TpmDisabled", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No TPM driver library could be loaded.
        /// </summary>
        internal static string TPMDetectionError_TpmDriverLibraryNotFound
        {
            get { return ResourceManager.GetString("TPMDetectionError_TpmDriverLibraryNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No TPM hardware was found.
        /// </summary>
        internal static string TPMDetectionError_TpmHwNotFound
        {
            get { return ResourceManager.GetString("TPMDetectionError_TpmHwNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The TPM is not present or is disabled in BIOS.
        /// </summary>
        internal static string TPMDetectionError_TpmNotPresentOrDisabledInBios
        {
            get { return ResourceManager.GetString("TPMDetectionError_TpmNotPresentOrDisabledInBios", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The TPM version information could not be read.
        /// </summary>
        internal static string TPMDetectionError_UnableToRetrieveVersionInfo
        {
            get { return ResourceManager.GetString("TPMDetectionError_UnableToRetrieveVersionInfo", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The TPM reports spec revision {0}, which is older than the lowest supported revision.
        /// </summary>
        internal static string TPMDetectionError_WrongSpecRevision
        {
            get { return ResourceManager.GetString("TPMDetectionError_WrongSpecRevision", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: IA32_FEATURE_CONTROL lacks the lock, VMX and SENTER enable bits that TXT needs on.
        /// </summary>
        internal static string TXTFeatureControlInvalid
        {
            get { return ResourceManager.GetString("TXTFeatureControlInvalid", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The TXT heap base address is not valid..
        /// </summary>
        internal static string TXTInvalidHeapBaseAddress
        {
            get { return ResourceManager.GetString("TXTInvalidHeapBaseAddress", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: SMBIOS type 4 processor type should be {0}, but {1} was read.
        /// </summary>
        internal static string TYPE4_ReturnedValueMismatch
        {
            get { return ResourceManager.GetString("TYPE4_ReturnedValueMismatch", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The ACPI DMAR table was not found.
        /// </summary>
        internal static string VTDDetectionError_DMAR_NotDetected
        {
            get { return ResourceManager.GetString("VTDDetectionError_DMAR_NotDetected", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The ACPI DMAR table is not valid.
        /// </summary>
        internal static string VTDDetectionError_DMAR_NotValid
        {
            get { return ResourceManager.GetString("VTDDetectionError_DMAR_NotValid", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: VTDPVC0BAR is not enabled.
        /// </summary>
        internal static string VTDPVC0BARNotEnabled
        {
            get { return ResourceManager.GetString("VTDPVC0BARNotEnabled", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The MADT lists the IOAPIC with ID {0} more than once.
        /// </summary>
        internal static string VTD_DuplicateIOAPICs
        {
            get { return ResourceManager.GetString("VTD_DuplicateIOAPICs", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The xHCI controller at {0} has no USB legacy support capability.
        /// </summary>
        internal static string VTD_XHCI_ECP_NoLegacySupport
        {
            get { return ResourceManager.GetString("VTD_XHCI_ECP_NoLegacySupport", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A {3} device scope of type {0} names device {2} with PCI header type {1}; an endpoint scope needs header type 0.
        /// </summary>
        internal static string VTdDetectionError_ValidateDevScope_PCIEndPoint
        {
            get { return ResourceManager.GetString("VTdDetectionError_ValidateDevScope_PCIEndPoint", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A {3} device scope of type {0} names device {2} with PCI header type {1}; a sub-hierarchy scope needs header type 1.
        /// </summary>
        internal static string VTdDetectionError_ValidateDevScope_PCIHierarchy
        {
            get { return ResourceManager.GetString("VTdDetectionError_ValidateDevScope_PCIHierarchy", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The ATSR device scope of type {4} at {0:X4}:{1:X2}:{2:X2}.{3:X} does not name an enumerated PCI device.
        /// </summary>
        internal static string VTdValidator_ATSRDeviceNull
        {
            get { return ResourceManager.GetString("VTdValidator_ATSRDeviceNull", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: IOAPIC device {0} has PCI header type {1}; it must be 0.
        /// </summary>
        internal static string VTdValidator_BadHeaderType
        {
            get { return ResourceManager.GetString("VTdValidator_BadHeaderType", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: A device scope of a {1} structure has a non-zero reserved field: {0}.
        /// </summary>
        internal static string VTdValidator_CheckDeviceScopes_ReservedFieldInvalid
        {
            get { return ResourceManager.GetString("VTdValidator_CheckDeviceScopes_ReservedFieldInvalid", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: VTDPVC0BAR 0x{0:X} is not enabled.
        /// </summary>
        internal static string VTdValidator_DRHDStructureMatch_DRHDNotEnabled
        {
            get { return ResourceManager.GetString("VTdValidator_DRHDStructureMatch_DRHDNotEnabled", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No DRHD has the VTDPVC0BAR base address (VTDPVC0BAR 0x{0:X}).
        /// </summary>
        internal static string VTdValidator_DRHDStructureMatch_NoPCIDRHDFound
        {
            get { return ResourceManager.GetString("VTdValidator_DRHDStructureMatch_NoPCIDRHDFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No suitable DRHD covers the endpoint device at {0}.
        /// </summary>
        internal static string VTdValidator_EndPointDeviceNoAppropriateDRHD
        {
            get { return ResourceManager.GetString("VTdValidator_EndPointDeviceNoAppropriateDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The HD Audio device {0} (device ID {1:X4}h) is not in the DRHD for non-isochronous traffic.
        /// </summary>
        internal static string VTdValidator_HDAudioDeviceNonISOCHNotInDRHD
        {
            get { return ResourceManager.GetString("VTdValidator_HDAudioDeviceNonISOCHNotInDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The HD Audio device {0} (device ID {1:X4}h) is not in a DRHD.
        /// </summary>
        internal static string VTdValidator_HDAudioDeviceNotInDRHD
        {
            get { return ResourceManager.GetString("VTdValidator_HDAudioDeviceNotInDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The IOAPIC device {0} (device ID {1:X4}h) is not in the DRHD at its VTBAR.
        /// </summary>
        internal static string VTdValidator_IOAPICDeviceNotInDRHD
        {
            get { return ResourceManager.GetString("VTdValidator_IOAPICDeviceNotInDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: In segment {0}, a DRHD other than the last one has the include-all flag set.
        /// </summary>
        internal static string VTdValidator_IncludeALLPCIExistsError
        {
            get { return ResourceManager.GetString("VTdValidator_IncludeALLPCIExistsError", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: In segment {0}, the last DRHD does not have the include-all flag set.
        /// </summary>
        internal static string VTdValidator_IncludeALLPCIFlagNotSet
        {
            get { return ResourceManager.GetString("VTdValidator_IncludeALLPCIFlagNotSet", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Interrupt remapping is enabled, but the LPC IOAPIC has no DRHD device scope.
        /// </summary>
        internal static string VTdValidator_IntRemapEnabled
        {
            get { return ResourceManager.GetString("VTdValidator_IntRemapEnabled", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: An IOAPIC device scope does not match exactly one DMAR device.
        /// </summary>
        internal static string VTdValidator_InvalidIOAPIC
        {
            get { return ResourceManager.GetString("VTdValidator_InvalidIOAPIC", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The LPC IOAPIC appears as a device in PCI configuration space.
        /// </summary>
        internal static string VTdValidator_LPCIOAPICinConfigSpace
        {
            get { return ResourceManager.GetString("VTdValidator_LPCIOAPICinConfigSpace", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The MCFG table has no bus range for the segment {0} of a DRHD (allocations: {1}).
        /// </summary>
        internal static string VTdValidator_NoDRHDSegmentMatch
        {
            get { return ResourceManager.GetString("VTdValidator_NoDRHDSegmentMatch", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The DRHD at 0x{0:X} does not match any VTBAR.
        /// </summary>
        internal static string VTdValidator_NoMachingDRHDBaseRegister
        {
            get { return ResourceManager.GetString("VTdValidator_NoMachingDRHDBaseRegister", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No RMRR device scope names the integrated graphics device at bus 0, device 2, function 0.
        /// </summary>
        internal static string VTdValidator_NoMachingDeviceInRMMR
        {
            get { return ResourceManager.GetString("VTdValidator_NoMachingDeviceInRMMR", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The MCFG table has no bus range for the segment {0} of an RMRR.
        /// </summary>
        internal static string VTdValidator_NoRMRRSegmentMatch
        {
            get { return ResourceManager.GetString("VTdValidator_NoRMRRSegmentMatch", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: Device {0} named by an IOAPIC device scope is not an IOAPIC (class 08h, subclass 00h).
        /// </summary>
        internal static string VTdValidator_PCISpaceNotIOAPIC
        {
            get { return ResourceManager.GetString("VTdValidator_PCISpaceNotIOAPIC", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: No suitable DRHD covers the PCI switch or bridge at {0}.
        /// </summary>
        internal static string VTdValidator_PCISwitchOrBridgeDeviceNoAppropriateDRHD
        {
            get { return ResourceManager.GetString("VTdValidator_PCISwitchOrBridgeDeviceNoAppropriateDRHD", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The DRHD at 0x{0:X} does not support queued invalidation.
        /// </summary>
        internal static string VTdValidator_QueuedINvalidationSupportError
        {
            get { return ResourceManager.GetString("VTdValidator_QueuedINvalidationSupportError", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The xHCI controller at {0} supports legacy emulation, but no RMRR device scope names it.
        /// </summary>
        internal static string VTdValidator_USBContollerNotFound
        {
            get { return ResourceManager.GetString("VTdValidator_USBContollerNotFound", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The IOAPIC device scope {0} names neither a PCI device nor the LPC IOAPIC.
        /// </summary>
        internal static string VTdValidator_UnknownApic
        {
            get { return ResourceManager.GetString("VTdValidator_UnknownApic", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: VTBAR is not enabled for device {0} (device ID {1:X4}h, vendor ID {2:X4}h).
        /// </summary>
        internal static string VTdValidator_VTBARnotEnalbed
        {
            get { return ResourceManager.GetString("VTdValidator_VTBARnotEnalbed", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to: The ACPI MADT (APIC) table was not found.
        /// </summary>
        internal static string VTd_ACPMADTNotFound
        {
            get { return ResourceManager.GetString("VTd_ACPMADTNotFound", resourceCulture); }
        }
    }
}
