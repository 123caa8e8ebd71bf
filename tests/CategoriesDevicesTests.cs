/*
 * The device and OS categories, asked through the dispatcher by path as the conformance
 * engine asks them, on a simulation file that each test writes. DetectionEngine and the category
 * singletons keep their state for the whole process, so each test loads its file in a fresh
 * AppDomain and hands back the values read as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// Asks the power, ACPI and device categories for values by path and compares each text answer
    /// with what the simulation records should yield. PowerSimFile is a format string: Fadt builds
    /// a FADT by hand, header, flags and checksum included, and returns its length and hex for the
    /// two placeholders. DevicesSimFile is passed as written. The requested paths come back in a
    /// dictionary keyed by the paths' own spelling, so each assertion must name a path that was
    /// asked for, and every value is a string such as "True", "2" or "57000".
    /// </summary>
    public class CategoriesDevicesTests
    {
        // FADT (see Fadt()), no S3 and no connected standby, and an OS name naming Windows 10:
        // the four conditions of modern standby. (Without an MCFG table and a PCI device the
        // engine reads PCI from the hardware, which is missing here.)
        private static readonly string PowerSimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<AcpiTables>
		<AcpiTable TableName=""FADT"">
			<Data numBytes=""{0}"">
				{1}
			</Data>
		</AcpiTable>" + McfgTable + @"
	</AcpiTables>
	<PciConfig>" + KabyLakeHostBridge + @"
	</PciConfig>
	<AlwaysOnAlwaysConnected HasConnectedStandbySupport=""False"" HasS3State=""False"" />
	<OsInfo OsName=""Microsoft Windows 10 Enterprise"" OSLanguage=""en-US"" OSBitSize=""64-bit"" />
</PlatformDumpContainer>";

        // Cameras: a software one (root#) and two physical ones, the PCI one of larger resolution
        // listed last. Microphones: one processing array and one plain microphone. NICs: one
        // adapter from the NIC API (15D8) and two network-class PCI devices, one of them the same
        // 15D8, which the adapter already covers. Battery 2 alone reports a battery.
        private static readonly string DevicesSimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PlatformDumpContainer>
	<CameraDevices>
		<CameraDevice Description=""Software Camera"" FriendlyName=""Virtual"" DevicePath=""\\?\root#image#0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}"">
			<VideoFilters>
				<CameraDeviceVideoFilter MajorType=""73646976-0000-0010-8000-00aa00389b71"" SubType=""32595559-0000-0010-8000-00aa00389b71"" BitRate=""0"" BitErrorRate=""0"" AvgTimePerFrame=""333333"" Width=""3840"" Height=""2160"" />
			</VideoFilters>
		</CameraDevice>
		<CameraDevice Description=""USB Video Device"" FriendlyName=""User Camera"" DevicePath=""\\?\usb#vid_04f2&amp;pid_b5ce#6&amp;0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}"">
			<VideoFilters>
				<CameraDeviceVideoFilter MajorType=""73646976-0000-0010-8000-00aa00389b71"" SubType=""32595559-0000-0010-8000-00aa00389b71"" BitRate=""0"" BitErrorRate=""0"" AvgTimePerFrame=""333333"" Width=""640"" Height=""480"" />
				<CameraDeviceVideoFilter MajorType=""73646976-0000-0010-8000-00aa00389b71"" SubType=""47504a4d-0000-0010-8000-00aa00389b71"" BitRate=""0"" BitErrorRate=""0"" AvgTimePerFrame=""333333"" Width=""1280"" Height=""720"" />
			</VideoFilters>
		</CameraDevice>
		<CameraDevice Description=""PCI Camera"" FriendlyName=""World Camera"" DevicePath=""\\?\pci#ven_8086&amp;dev_9d32#3&amp;0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}"">
			<VideoFilters>
				<CameraDeviceVideoFilter MajorType=""73646976-0000-0010-8000-00aa00389b71"" SubType=""32595559-0000-0010-8000-00aa00389b71"" BitRate=""0"" BitErrorRate=""0"" AvgTimePerFrame=""333333"" Width=""1920"" Height=""1080"" />
			</VideoFilters>
		</CameraDevice>
	</CameraDevices>
	<MicrophoneArrayDevices>
		<MicrophoneArrayDevice Ksnodetype=""KSNODETYPE_PROCESSING_MICROPHONE_ARRAY"" FriendlyName=""Microphone Array (Intel SST)"" AudioEndpointFormFactor=""4"" />
		<MicrophoneArrayDevice Ksnodetype=""KSNODETYPE_MICROPHONE"" FriendlyName=""Microphone (Headset)"" AudioEndpointFormFactor=""4"" />
	</MicrophoneArrayDevices>
	<BroadbandAdapters>
		<BroadbandAdapter DeviceId=""356789012345678"" Manufacturer=""Example Modems"" Model=""EX-LTE-100"" ConnectionType=""GSM"" />
		<BroadbandAdapter DeviceId=""356789012345679"" Manufacturer=""Example Modems"" Model=""EX-LTE-200"" ConnectionType=""GSM"" />
	</BroadbandAdapters>
	<AcpiTables>" + McfgTable + @"
	</AcpiTables>
	<PciConfig>" + Pci(25, 0, 48, 0, 0x15028086, 4, 4, 0x00100006, 4, 8, 0x02000004, 4, 0x2C, 0x22468086, 4) + Pci(31, 6, 16, 0, 0x15D88086, 4, 4, 0x00100006, 4, 8, 0x02000021, 4) + @"
	</PciConfig>
	<NicAdapters>
		<NICAdapter Device=""15D8"" SubFunction=""2246"" Description=""Intel(R) Ethernet Connection (4) I219-V"" DriverEnabled=""True"" DriverVersion=""12.15.25.6"" MACAddress=""00:11:22:33:44:66"" />
	</NicAdapters>
	<Software_Versions>
		<SoftwareVersion Description=""IntelGraphicsDriverVersion"" Version=""21.20.16.4590"" />
		<SoftwareVersion Description=""OsServicePackVersion"" Version=""1"" />
	</Software_Versions>
	<Battery_Info>
		<BatteryInfo Exists=""False"" Description=""Battery 1 Design Capacity"" BatteryInfoData=""57000"" BatteryFullChargeCapacity=""52000"" ManufacturerName=""SMP"" DeviceName=""01AV430"" />
		<BatteryInfo Exists=""TRUE"" Description=""Battery 2 Design Capacity"" BatteryInfoData=""0"" BatteryFullChargeCapacity=""0"" ManufacturerName="""" DeviceName="""" />
	</Battery_Info>
	<OsInfo OsName=""Microsoft Windows Technical Preview"" OSLanguage=""en-US"" OSBitSize=""64-bit"" />
	<AMTCommandResponsePairs>
		<AMTData CmdType=""CFG_GetProvisioningState"" Status=""AMT_STATUS_SUCCESS"">
			<CmdBuff numBytes=""12"">
				01 01 00 00 11 00 00 04 00 00 00 00
			</CmdBuff>
			<RspBuff numBytes=""20"">
				01 01 00 00 11 00 80 04 08 00 00 00 00 00 00 00
				02 00 00 00
			</RspBuff>
		</AMTData>
		<AMTData CmdType=""CFG_GetSecurityParameters"" Status=""AMT_STATUS_SUCCESS"">
			<CmdBuff numBytes=""12"">
				01 01 00 00 1B 00 00 04 00 00 00 00
			</CmdBuff>
			<RspBuff numBytes=""84"">
				01 01 00 00 1B 00 80 04 48 00 00 00 00 00 00 00
				00 00 00 00 01 00 00 00 00 00 00 00 01 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 00 00 00
			</RspBuff>
		</AMTData>
		<AMTData CmdType=""CFG_GetCodeVersions"" Status=""AMT_STATUS_SUCCESS"">
			<CmdBuff numBytes=""12"">
				01 01 00 00 1A 00 00 04 00 00 00 00
			</CmdBuff>
			<RspBuff numBytes=""129"">
				01 01 00 00 1A 00 80 04 75 00 00 00 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
				00 01 00 00 00 05 00 46 6C 61 73 68 00 00 00 00
				00 00 00 00 00 00 00 00 00 00 00 07 00 31 31 2E
				38 2E 35 30 00 00 00 00 00 00 00 00 00 00 00 00
				00
			</RspBuff>
		</AMTData>
	</AMTCommandResponsePairs>
	<TbControllerInfo PowerUpStatus=""Success"" SkipThunderboltForcePower=""False"" DeviceIDInfoOnly=""15D2"" SubSystemIDInfoOnly=""2246"" Description=""Thunderbolt(TM) Controller - 15D2"" DriverVersion=""17.4.79.500"" />
	<AuthenticateData DalEnabled=""TRUE"" JhiEnabled=""True"" PtdEnabled=""false"" TlsEnabledInMe=""false"" MeCapabilities=""00040000"" />
</PlatformDumpContainer>";

        /// <summary>
        /// A FADT of revision 6 whose flags have LOW_POWER_S0_IDLE_CAPABLE (bit 21) set and whose
        /// checksum byte makes the bytes sum to zero, as hex text.
        /// </summary>
        private static string Fadt(out int length)
        {
            // 276 zero-filled bytes; any field not set below reads as zero.
            var fadt = new byte[0x114];
            // The ACPI table header: signature at offset 0, then the 4-byte length at 4, revision
            // at 8 and checksum at 9.
            Encoding.ASCII.GetBytes("FACP").CopyTo(fadt, 0);
            BitConverter.GetBytes(fadt.Length).CopyTo(fadt, 4);
            // Revision 6, which /ACPI/FADT/Revision reads back as "6".
            fadt[8] = 6;
            // The flags dword at offset 0x70 becomes 0x00200010: bit 21 plus bit 4 (0x10).
            BitConverter.GetBytes(0x00200000u | 0x10u).CopyTo(fadt, 0x70);
            // Summed while byte 9 is still zero, so the result is the two's complement of the
            // total. A sum ending in 0x2A gives 0xD6, and 0x2A + 0xD6 = 0x100 wraps to zero. A sum
            // already ending in 0x00 gives 0x100, which the byte cast turns into 0. Any byte
            // written after this line breaks ChecksumValid.
            fadt[9] = (byte)(0x100 - fadt.Sum(b => b) % 0x100);
            // Fills the numBytes attribute so that it matches the hex that follows.
            length = fadt.Length;
            return Hex(fadt);
        }

        [Fact]
        public void AcpiAndPowerComputeFromTheFadt()
        {
            int length;
            string hex = Fadt(out length);
            // Only PowerSimFile goes through string.Format, filling {0} with the length and {1}
            // with the hex. DevicesSimFile has braces in its device paths, which string.Format
            // would reject with FormatException.
            Dictionary<string, string> read = AskPaths(string.Format(PowerSimFile, length, hex),
                "/ACPI/FADT/Revision", "/ACPI/FADT/ChecksumValid", "/ACPI/FADT/LowPowerS0IdleCapable",
                "/Power/ConnectedStandbySupported", "/Power/ModernStandbySupported");

            // Revision is the byte at offset 8, ChecksumValid rests on the checksum byte, and
            // LowPowerS0IdleCapable rests on bit 21 of the flags.
            Assert.Equal("6", read["/ACPI/FADT/Revision"]);
            Assert.Equal("True", read["/ACPI/FADT/ChecksumValid"]);
            Assert.Equal("True", read["/ACPI/FADT/LowPowerS0IdleCapable"]);
            // Connected standby is False while modern standby is True, so the two are reported
            // separately from the same file.
            Assert.Equal("False", read["/Power/ConnectedStandbySupported"]);
            Assert.Equal("True", read["/Power/ModernStandbySupported"]);
        }

        [Fact]
        public void DeviceCategoriesComputeFromTheirRecords()
        {
            // Both the /Broadband and /BroadBand spellings are asked as they stand and read back
            // under those same spellings.
            Dictionary<string, string> read = AskPaths(DevicesSimFile,
                "/Camera/Cameras/IsPresent", "/Camera/Cameras/Count", "/Camera/Cameras[0]/Name",
                "/Camera/Cameras[0]/Video/Is1080p", "/Camera/Cameras[1]/Video/MaxWidth", "/Camera/Cameras[1]/Video/Is720p",
                "/NIC/NICs/Count", "/NIC/NICs[0]/Model", "/NIC/NICs[0]/Driver_Version", "/NIC/NICs[1]/Model",
                "/NIC/NICs[1]/SubFunc", "/NIC/NICs[1]/BrandString", "/NIC/LM82579ExistsAndIsEnabled",
                "/MicrophoneArray/MicrophoneArrayIsPresent", "/MicrophoneArray/ProcessingMicrophoneArrayIsPresent",
                "/MicrophoneArray/Count", "/MicrophoneArray/FriendlyName",
                "/Broadband/Count", "/BroadBand/Model",
                "/Battery/Exists", "/Battery/Battery1DesignCapacity",
                "/Graphics/IntelGraphicsDriver_Version", "/OS/OSName", "/OS/ServicePack",
                "/AMT/MEI/AMTProvisioningState", "/AMT/MEI/TLSSecurityEnabled", "/AMT/MEI/EnterpriseModeEnabled",
                "/AMT/MEI/SecurityProvisioningState", "/AMT/MEI/FlashVersion",
                "/Thunderbolt/HostControllerDeviceID", "/Thunderbolt/DriverVersionTernary",
                "/Authenticate/DALEnabled", "/Authenticate/PTDEnabled");

            // the physical cameras only, largest resolution first
            Assert.Equal("True", read["/Camera/Cameras/IsPresent"]);
            // The root# software camera is left out even though it has the largest mode,
            // 3840x2160.
            Assert.Equal("2", read["/Camera/Cameras/Count"]);
            // World Camera, at 1920x1080, ranks first even though it is listed last in the file.
            Assert.Equal("World Camera", read["/Camera/Cameras[0]/Name"]);
            // Is1080p holds for its 1920x1080 mode.
            Assert.Equal("True", read["/Camera/Cameras[0]/Video/Is1080p"]);
            // User Camera's MaxWidth is the larger of its two modes, 640 and 1280.
            Assert.Equal("1280", read["/Camera/Cameras[1]/Video/MaxWidth"]);
            // Is720p holds for its 1280x720 mode.
            Assert.Equal("True", read["/Camera/Cameras[1]/Video/Is720p"]);
            // the adapter first, then the PCI network controllers it does not cover
            Assert.Equal("2", read["/NIC/NICs/Count"]);
            // The adapter's model and driver version come from the NICAdapter record.
            Assert.Equal("15D8", read["/NIC/NICs[0]/Model"]);
            Assert.Equal("12.15.25.6", read["/NIC/NICs[0]/Driver_Version"]);
            // 1502 is the upper word of the ID dword 0x15028086 of the first PCI record, with
            // vendor 8086 in the lower word; the 15D8 PCI record is not listed again.
            Assert.Equal("1502", read["/NIC/NICs[1]/Model"]);
            Assert.Equal("2246", read["/NIC/NICs[1]/SubFunc"]);     // the subsystem ID, not its vendor
            // A controller known only from PCI reports an empty brand string.
            Assert.Equal("", read["/NIC/NICs[1]/BrandString"]);
            Assert.Equal("True", read["/NIC/LM82579ExistsAndIsEnabled"]);
            // node types are told apart; the count takes every entry
            Assert.Equal("False", read["/MicrophoneArray/MicrophoneArrayIsPresent"]);
            Assert.Equal("True", read["/MicrophoneArray/ProcessingMicrophoneArrayIsPresent"]);
            Assert.Equal("2", read["/MicrophoneArray/Count"]);
            // FriendlyName is that of the first record.
            Assert.Equal("Microphone Array (Intel SST)", read["/MicrophoneArray/FriendlyName"]);
            Assert.Equal("2", read["/Broadband/Count"]);
            // Model likewise comes from the first of the two adapters.
            Assert.Equal("EX-LTE-100", read["/BroadBand/Model"]);
            // Exists is True from battery 2's "TRUE", while the design capacity still comes from
            // battery 1, whose Exists is False.
            Assert.Equal("True", read["/Battery/Exists"]);
            // 57000 is battery 1's BatteryInfoData, not its full-charge capacity of 52000.
            Assert.Equal("57000", read["/Battery/Battery1DesignCapacity"]);
            Assert.Equal("21.20.16.4590", read["/Graphics/IntelGraphicsDriver_Version"]);
            // The OS name comes back with "Windows 10 " prepended to the recorded name.
            Assert.Equal("Windows 10 Microsoft Windows Technical Preview", read["/OS/OSName"]);
            // ServicePack is the OsServicePackVersion software version.
            Assert.Equal("1", read["/OS/ServicePack"]);
            // The provisioning, security and flash version values are read from the recorded AMT
            // response buffers.
            Assert.Equal("Post", read["/AMT/MEI/AMTProvisioningState"]);
            Assert.Equal("Enabled", read["/AMT/MEI/TLSSecurityEnabled"]);
            Assert.Equal("Disabled", read["/AMT/MEI/EnterpriseModeEnabled"]);
            Assert.Equal("In", read["/AMT/MEI/SecurityProvisioningState"]);
            Assert.Equal("11.8.50", read["/AMT/MEI/FlashVersion"]);     // an entry after the reply's fixed part
            // The device ID comes from DeviceIDInfoOnly, and the driver version is passed through
            // as written.
            Assert.Equal("15D2", read["/Thunderbolt/HostControllerDeviceID"]);
            Assert.Equal("17.4.79.500", read["/Thunderbolt/DriverVersionTernary"]);
            // DalEnabled "TRUE" and PtdEnabled "false" are both read without regard to case.
            Assert.Equal("True", read["/Authenticate/DALEnabled"]);
            Assert.Equal("False", read["/Authenticate/PTDEnabled"]);
        }
    }
}
