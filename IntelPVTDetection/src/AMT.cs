/*
 * Reads remote-management firmware facts and platform state and returns each as readable text,
 * mostly through properties tagged with a PvtAttribute path. Most properties send one
 * command/response pair through DetectionEngine.AmtCmdRsp.PerformCommand, typed to a response
 * struct. They then check that the result is non-null and that its Status is AMT_SUCCESS, and turn
 * one field into a string. Failures are logged and return an "Unable to detect …" or "Not
 * Supported" text instead of throwing. Commands tied to a firmware generation are first gated by
 * IsCommandSupported, which compares the firmware major version from BIOS data. Nothing is cached
 * between reads, so every property access issues fresh firmware calls, PCI config reads or service
 * queries, the last two through _pciExCfg and PlatformService.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Runtime.InteropServices;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Platform.PlatformLib.ME;
using Intel.PVT.Detection.Chuck;
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
	/// <summary>
	/// Represents the AMT collector object. It contains all the properities for calling
	/// AMT GetCodeVersions, FwPltfmUiInfo
	/// </summary>
	internal class AMT
	{
		#region variables

		/// <summary>
		/// Passed as the category argument of Logger.Write(message, category, priority); in this
		/// class priority 1 is used only for the constructor failure and 3 everywhere else.
		/// </summary>
		private const string THIS_MODULE = "AMT.cs";
		/// <summary>
		/// Config-space offset read as a 16-bit value in StolenMemory; the value found there
		/// decides which register and mask are checked.
		/// </summary>
		private const int DID_OFFSET = 2;
		/// <summary>
		/// Passed unchanged to PlatformService as the driver name to look up.
		/// </summary>
		private const string HECI_DRIVER_SVC = "HECI|MEI";
		private const string LMS_SERVICE = "LMS";

		/// <summary>
		/// Each request code pairs with a response code that differs only by 0x00800000, for
		/// example 0x04000008 and 0x04800008; PerformCommand receives both.
		/// </summary>
		private const uint CMD_CFG_GET_PROVISIONING_MODE = 0x04000008;
		private const uint RSP_CFG_GET_PROVISIONING_MODE = 0x04800008;
		private const uint CMD_CFG_GET_PROVISIONING_STATE = 0x04000011;
		private const uint RSP_CFG_GET_PROVISIONING_STATE = 0x04800011;
		private const uint CMD_CFG_GET_CODE_VERSIONS = 0x0400001A;
		private const uint RSP_CFG_GET_CODE_VERSIONS = 0x0480001A;
		private const uint CMD_CFG_GET_SECURITY_PARAMETERS = 0x0400001B;
		private const uint RSP_CFG_GET_SECURITY_PARAMETERS = 0x0480001B;
		private const uint CMD_CFG_GET_END_OF_POST_STATE = 0x04000020;
		private const uint RSP_CFG_GET_END_OF_POST_STATE = 0x04800020;
		private const uint CMD_CFG_GET_LAN_INTERFACE_SETTING = 0x04000048;
		private const uint RSP_CFG_GET_LAN_INTERFACE_SETTING = 0x04800048;
		private const uint CMD_CFG_GET_FEATURE_STATUS = 0x04000049;
		private const uint RSP_CFG_GET_FEATURE_STATUS = 0x04800049;
		private const uint CMD_CFG_GET_CONFIG_SERVER_DATA = 0x0400004E;
		private const uint RSP_CFG_GET_CONFIG_SERVER_DATA = 0x0480004E;
		private const uint CMD_CFG_GET_FQDN = 0x04000056;
		private const uint RSP_CFG_GET_FQDN = 0x04800056;
		private const uint CMD_CFG_GET_REDIRECTION_STATE = 0x04000058;
		private const uint RSP_CFG_GET_REDIRECTION_STATE = 0x04800058;
		private const uint CMD_CFG_GET_CONTROL_MODE = 0x0400006B;
		private const uint RSP_CFG_GET_CONTROL_MODE = 0x0480006B;
		private const uint CMD_CFG_GET_EHBC_STATE = 0x04000084;
		private const uint RSP_CFG_GET_EHBC_STATE = 0x04800084;
		/// <summary>
		/// The same pairing holds in this second command group: 0x05000004 is answered by
		/// 0x05800004.
		/// </summary>
		private const uint CMD_AMT_GET_FULL_TEST_COUNTER = 0x05000004;
		private const uint RSP_AMT_GET_FULL_TEST_COUNTER = 0x05800004;

        /// <summary>
        /// Locked only while Instance creates the single object.
        /// </summary>
        private static readonly object SyncRoot = new object();

		/// <summary>
		/// We need to cache the interfaces to force us to open only once per DLL/COM load.
		/// </summary>
		private static AMT _instance;

		/// <summary>
		/// Set from the driver-library factory in the private constructor; set back to null when
		/// that factory throws.
		/// </summary>
		private IDriverLibAPI _drvLib;
		/// <summary>
		/// Assigned only by the private constructor; an object built through the internal
		/// constructor keeps this null.
		/// </summary>
		private readonly IPlatformLib _platLib;
		/// <summary>
		/// Source of every PCI config read in StolenMemory and GetStolenMemReg; when
		/// GetPvtDriverLib throws, the assignment below it is skipped and this stays null.
		/// </summary>
		private readonly IPciExpressCfg _pciExCfg;

		#endregion

		#region Constructor
		/// <summary>
		/// Constructor for AMT collector.
		/// </summary>
		private AMT()
		{
			// Tracer marks the enclosed work as a traced "AMT" operation and closes the trace when
			// the using block disposes it; most members here follow the same pattern.
			using (new Tracer("AMT"))
			{
                try
                {
                    // The driver library is fetched before the PCI config reader, so an exception
                    // here skips both assignments.
                    _drvLib = DetectionLibFactory.GetPvtDriverLib();
                    _pciExCfg = DetectionEngine.PciExpressCfg;
                }
                catch (Exception ex)
                {
                    // The exception is logged at priority 1 and swallowed, so construction still
                    // completes with whatever was assigned.
                    Logger.Write("AMT constructor:DriverLib initialization failure: " + ex.Message + " type:" + ex.GetType(), THIS_MODULE, 1);
                    this._drvLib = null;
                }
                // This call sits outside the try, so its failure escapes the constructor;
                // _instance then stays null and the next Instance access tries again.
                _platLib = DetectionLibFactory.GetPlatformLib();
            }
		}

        /// <summary>
        /// Double-checked creation: the outer null test skips the lock once the object exists, and
        /// the inner test inside the lock stops two racing threads from each building one.
        /// </summary>
        public static AMT Instance
        {
            get
            {
                if( _instance == null )
                {
                    lock( SyncRoot )
                    {
                        if(_instance == null )
                        {
                            _instance = new AMT();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Lets a caller supply the driver library and PCI config reader directly, bypassing the
        /// factories and the singleton; no Tracer is opened and _platLib is left null.
        /// </summary>
        internal AMT(IDriverLibAPI drvLib, IPciExpressCfg cfg)
        {
            this._drvLib = drvLib;
            this._pciExCfg = cfg;
        }
		#endregion

		#region MEI

		[PvtAttribute("/AMT/MEI/WiFiUsedByAMT", "Returns true if Wifi Enabled")]
		public string WiFiUsedByAMT
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// The selector 1 is serialized into four bytes in machine byte order, 01 00 00
					// 00 on a little-endian machine, and sent as the command argument.
					uint InterfaceSelected = 1;
					byte[] argument = BitConverter.GetBytes(InterfaceSelected);

					// A null result means the exchange itself failed; a non-null result can still
					// carry a failing Status, which is checked next.
					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_LAN_INTERFACE_SETTING_RESPONSE>(CMD_CFG_GET_LAN_INTERFACE_SETTING, RSP_CFG_GET_LAN_INTERFACE_SETTING, "CFG_GetLanInterfaceSettings_Wireless", argument);
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_LAN_INTERFACE_SETTING_RESPONSE responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							// Any value other than AMT_BOOLEAN.TRUE reads as "Disabled".
							return responseObj.Enabled == AMT_BOOLEAN.TRUE ? "Enabled" : "Disabled";
						}
						else
						{
							Logger.Write("CFG_GetLanInterfaceSettings_Wireless  call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
						}
					}
					// Reached both when the exchange fails and when Status is not success; only
					// the second case is logged.
					return "Unable to detect Wi-Fi LAN interface status";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/WiFiMacAddress", "Returns Wi-Fi Mac Address")]
		public string WiFiMacAddress
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Same request as WiFiUsedByAMT, sent again, because the two properties share
					// no state.
					uint InterfaceSelected = 1;
					byte[] argument = BitConverter.GetBytes(InterfaceSelected);

					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_LAN_INTERFACE_SETTING_RESPONSE>(CMD_CFG_GET_LAN_INTERFACE_SETTING, RSP_CFG_GET_LAN_INTERFACE_SETTING, "CFG_GetLanInterfaceSettings_Wireless", argument);
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_LAN_INTERFACE_SETTING_RESPONSE responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							// For example the bytes 00 1A 2B 3C 4D 5E become "00-1A-2B-3C-4D-5E"
							// and then "001A2B3C4D5E".
							return BitConverter.ToString(responseObj.MacAddress).Replace("-", "");
						}
						Logger.Write("CFG_GetLanInterfaceSettings_Wireless  call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
					}
					return "Unable to detect Wi-Fi LAN Interface MAC address";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTProvisioningMode", "Returns the Brand type of AMT: None|Smb|Enterprise")]
		public string AMTProvisioningMode
		{
			get
			{
				using (new Tracer("AMT"))
				{
					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_PROVISIONING_MODE_RESPONSE>(CMD_CFG_GET_PROVISIONING_MODE, RSP_CFG_GET_PROVISIONING_MODE, "CFG_GetProvisioningMode");
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_PROVISIONING_MODE_RESPONSE responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							// Enum ToString gives the member name, or the bare number for a value
							// the enum does not define.
							return responseObj.ProvisioningMode.ToString();
						}
						Logger.Write("CFG_GetProvisioningMode call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
					}
					return "Unable to detect AMT mode";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTProvisioningState", "Returns the provisioning state: Pre|In|Post")]
		public string AMTProvisioningState
		{
			get
			{
				using (new Tracer("AMT"))
				{
					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_PROVISIONING_STATE_RESPONSE>(CMD_CFG_GET_PROVISIONING_STATE, RSP_CFG_GET_PROVISIONING_STATE, "CFG_GetProvisioningState");
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_PROVISIONING_STATE_RESPONSE responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							return responseObj.ProvisioningState.ToString();
						}
						Logger.Write("CFG_GetProvisioningState call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
					}
					return "Unable to detect AMT state";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AmtEhBcState", "Returns the EHBC State AMT: Enabled or Disabled")]
		public string AmtEhBcState
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Requires firmware major version 7 or later; older firmware gets "Not
					// Supported" with no command sent.
					if (IsCommandSupported("7", VersionCompareOp.GreaterThanOrEqual))
					{
						var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_EHBC_STATE_RESPONSE>(CMD_CFG_GET_EHBC_STATE, RSP_CFG_GET_EHBC_STATE, "CFG_GetEHBCState");
						if (nullableValue != null)
						{
							AmtCmdRspStructures.CFG_GET_EHBC_STATE_RESPONSE responseObj = nullableValue.Value;
							// Only states 0 and 1 are accepted; a successful reply with a state of
							// 2 or more is logged with its success status and falls through to
							// "Not Supported".
							if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS && (int)responseObj.EHBCState < 2)
							{
								return responseObj.EHBCState.ToString();
							}
							Logger.Write("CFG_GetEHBCState call was not successful. Error code= " + responseObj.Status, THIS_MODULE, 3);
						}
					}
					// Also the result for a failed exchange or a non-success status, so callers
					// cannot tell those cases apart from old firmware.
					return "Not Supported";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTControlMode", "Returns the Control Mode of AMT: None|Client|Admin")]
		public string AMTControlMode
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Needs major version 6 or later; the two failure texts separate "call failed"
					// from "firmware too old".
					if (IsCommandSupported("6", VersionCompareOp.GreaterThanOrEqual))
					{
						var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_CONTROL_MODE_RESPONSE>(CMD_CFG_GET_CONTROL_MODE, RSP_CFG_GET_CONTROL_MODE, "CFG_GetControlMode");
						if (nullableValue != null)
						{
							AmtCmdRspStructures.CFG_GET_CONTROL_MODE_RESPONSE responseObj = nullableValue.Value;
							if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
							{
								return responseObj.ControlMode.ToString();
							}
							Logger.Write("CFG_GetControlMode call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
						}
						return "Unable to detect control mode";
					}
					return "Unable to detect Control Mode. This API is not supported on this platform.";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/EndOfPostState", "Returns the end of post state, Pre|In|Post")]
		public string AMTEndOfPostState
		{
			get
			{
				using (new Tracer("AMT"))
				{
					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_END_OF_POST_STATE_RESPONSE>(CMD_CFG_GET_END_OF_POST_STATE, RSP_CFG_GET_END_OF_POST_STATE, "CFG_GetEndOfPostState");
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_END_OF_POST_STATE_RESPONSE responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							// BiosMode is cast straight to ENDOFPOSTSTATES, so a value outside
							// that enum prints as its number.
							ENDOFPOSTSTATES state = (ENDOFPOSTSTATES)responseObj.BiosMode;
							return state.ToString();
						}
						Logger.Write("CFG_GetEndOfPostState call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
					}
					return "Unable to detect End of Post State";
				}
			}
		}

		/// <summary>
		/// Sends one FWU_GetPlatformType request and hands its Info bitfield to the mask helper for
		/// the requested field. Each brand, image, PV, SKU or platform property repeats the whole
		/// firmware call.
		/// </summary>
		public string GetAMTFirmwareInfo(AMT_FW_INFO fwInfo)
		{
			using (new Tracer("AMT"))
			{
				// This overload is keyed by an FWU_CMD_TYPE value instead of a request/response
				// code pair.
				var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.FWU_MESSAGE_RESPONSE>(FWU_CMD_TYPE.FWU_GET_PLATFORM_TYPE, "FWU_GetPlatformType");
				if (nullableValue != null)
				{
					AmtCmdRspStructures.FWU_MESSAGE_RESPONSE responseObj = nullableValue.Value;
					if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
					{
						// Exactly one branch matches a known AMT_FW_INFO value; every mask helper
						// decodes a different bit range of the same Info word.
						if (fwInfo == AMT_FW_INFO.Brand)
						{
							return MaskAMTBrands(responseObj.Info);
						}
						if (fwInfo == AMT_FW_INFO.PV)
						{
							return MaskAMTPV(responseObj.Info);
						}
						if (fwInfo == AMT_FW_INFO.ImageType)
						{
							return MaskAMTImageType(responseObj.Info);
						}
						if (fwInfo == AMT_FW_INFO.PlatformType)
						{
							return MaskAMTPlatformType(responseObj.Info);
						}
						if (fwInfo == AMT_FW_INFO.SkuType)
						{
							return MaskAMTSKUType(responseObj.Info);
						}
					}
					// Reached when Status is not success, and also when fwInfo matches none of the
					// branches above.
					Logger.Write("FWU_GetPlatformType call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
				}
				return "Unable to detect AMT " + fwInfo.ToString();
			}
		}

		[PvtAttribute("/AMT/MEI/AMTBrand", "Returns the Brand type of AMT: No Brand|Full|Standard|L3|Local|SBA")]
		public string AMTBrand
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTFirmwareInfo(AMT_FW_INFO.Brand);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTImageType", "Returns the Image Type of AMT: No ME|Ignition FW|ME Lite|ME Full 4MB|ME Full 8MB")]
		public string AMTImageType
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTFirmwareInfo(AMT_FW_INFO.ImageType);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTPV", "Returns the Image SKU of AMT: PV False|PV True")]
		public string AMTPV
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTFirmwareInfo(AMT_FW_INFO.PV);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTSuperSKU", "Returns the Image SKU of AMT: RegularSKU|SuperSKU")]
		public string AMTSuperSKU
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTFirmwareInfo(AMT_FW_INFO.SkuType);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTPlatformType", "Returns the Platform Type of AMT: Mobile|Desktop|Server|Workstation")]
		public string AMTPlatformType
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTFirmwareInfo(AMT_FW_INFO.PlatformType);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/MEManufCounter", "Returns the MEManufCounter value from the HECI driver")]
		public string AmtMeManufCounter
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// The gate runs the other way: the counter is read only below major version 7,
					// so version 6 sends the command (6 < 7) while version 7 and later get the
					// "not supported" text.
					if (IsCommandSupported("7", VersionCompareOp.LessThan))
					{
						var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.AMT_FULL_TEST_COUNTER_RESPONSE>(CMD_AMT_GET_FULL_TEST_COUNTER, RSP_AMT_GET_FULL_TEST_COUNTER, "AMT_GetFullTestCounter");
						if (nullableValue != null)
						{
							AmtCmdRspStructures.AMT_FULL_TEST_COUNTER_RESPONSE responseObj = nullableValue.Value;
							if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
							{
								// Formatted with the invariant culture so the digits do not depend
								// on the machine's regional settings.
								return responseObj.CounterValue.ToString(CultureInfo.InvariantCulture);
							}
							Logger.Write("AMT_GetFullTestCounter call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
						}
						return "Unable to detect Manufacturer Counter";
					}
					return "Unable to detect manufacturer counter. This API is not supported on this platform.";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/HostNameVerified", "Returns the the name for AMT Host system.")]
		public string AMTHostNameVerified
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Needs major version 6 or later, like the other configuration queries gated
					// the same way.
					if (IsCommandSupported("6", VersionCompareOp.GreaterThanOrEqual))
					{
						var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_FQDN_RESPONSE>(CMD_CFG_GET_FQDN, RSP_CFG_GET_FQDN, "CFG_GetFQDN");
						if (nullableValue != null)
						{
							AmtCmdRspStructures.CFG_GET_FQDN_RESPONSE responseObj = nullableValue.Value;
							if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
							{
								// Only the first HostNameLength bytes of the buffer are decoded as
								// ASCII; a length of zero returns "Blank" instead of an empty
								// string.
								if (responseObj.HostNameLength > 0)
								{
									return Encoding.ASCII.GetString(responseObj.FQDN.buffer, 0, (int)responseObj.HostNameLength);
								}
								return "Blank";
							}
							Logger.Write("CFG_GetFQDN call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
						}
						return "Unable to detect Hostname";
					}
					return "Unable to detect Hostname. This API is not supported on this platform.";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTBuildNumber", "Returns Frimware build number")]
		public string AMTBuildNumber
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Each version property passes a search text that GetAMTCodeVersions looks for
					// inside the firmware's version descriptions.
					return GetAMTCodeVersions("Build Number");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AMTFirmwareVersion", "Returns the Firmware version string")]
		public string AMTFirmwareVersion
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// "AMT" is also a substring of "AMTApps", so whichever of those entries comes
					// first in the firmware's list supplies this value.
					return GetAMTCodeVersions("AMT");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/FlashVersion", "Returns the 'Flash' version")]
		public string AMTFlashVersion
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("Flash");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/NetStackVersion", "Returns  the 'Netstack' version")]
		public string AMTNetStackVersion
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("Netstack");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/AppsVersion", "Returns the 'AMTApps' version")]
		public string AMTAppsVersion
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("AMTApps");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/CoreVersion", "Verifies the GetCoreVersion call passes")]
		public bool AMTCoreVersion
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Returns true without sending any command, so the result does not depend on
					// the firmware.
					return true;
				}
			}
		}

		[PvtAttribute("/AMT/MEI/RecoveryBuildNumber", "Returns the 'Recovery Build Num'")]
		public string AMTRecoveryBuildNumber
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("Recovery Build Num");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/VendorID", "Returns the 'VendorID' version")]
		public string AMTVendorID
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("VendorID");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/RecoveryVersion", "Returns the 'Recovery Version' version")]
		public string AMTRecoveryVersion
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("Recovery Version");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/LegacyMode", "Returns the 'Legacy Mode' version")]
		public string AMTLegacyMode
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetAMTCodeVersions("Legacy Mode");
				}
			}
		}

		[PvtAttribute("/AMT/MEI/Sku", "Returns the 'Sku' version")]
		public string AMTSku
		{
			get
			{
				using (new Tracer("AMT"))
				{
					string sku = GetAMTCodeVersions("Sku");
					// Relies on every failure text from GetAMTCodeVersions containing "Unable";
					// any other string is treated as a decimal number.
					if (!sku.Contains("Unable"))
					{
						// The decimal string is reprinted as unpadded hex, for example "14"
						// becomes 14 and then "0xE".
						return string.Format("0x{0:X}", Convert.ToInt32(sku));
					}
					return sku;
				}
			}
		}

		[PvtAttribute("/AMT/MEI/WebUIEnabled", "Verifies if WEB UI is enabled|disabled")]
		public string AmtWebUi
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Feature selector 2, serialized to four bytes, picks the feature whose status
					// is returned.
					uint featureSelected = 2;
					byte[] argument = BitConverter.GetBytes(featureSelected);

					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_FEATURE_STATUS_RESPONSE_WEB_UI_STATUS>(CMD_CFG_GET_FEATURE_STATUS, RSP_CFG_GET_FEATURE_STATUS, "CFG_GetFeatureStatus_WebUIStatus", argument);
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_FEATURE_STATUS_RESPONSE_WEB_UI_STATUS responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							// The feature flag is mapped to "Enabled" or "Disabled" by
							// AmtBoolToStringValue.
							return AmtBoolToStringValue(responseObj.WEBUIstatus);
						}
						Logger.Write("CFG_GetFeatureStatus  call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
					}
					return "Unable to detect WebUI status";
				}
			}
		}

		[PvtAttribute("/AMT/MEI/SOLEnabled", "Verifies if SOL is enabled|disabled")]
		public string AMTSOL
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Each redirection property sends its own CFG_GetRedirectionState, so reading
					// SOL, IDER and KVM costs three calls.
					return GetRedirectionState(AMT_REDIRECTIONS.SOL);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/IDEREnabled", "Verifies if IDER is enabled|disabled")]
		public string AMTIDER
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetRedirectionState(AMT_REDIRECTIONS.IDER);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/KVMEnabled", "Verifies if KVM is enabled|disabled")]
		public string AMTKVM
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return GetRedirectionState(AMT_REDIRECTIONS.KVM);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/EnterpriseModeEnabled", "Verifies the GetSecurityParameters for Enterprise Mode")]
		public string AMTEnterpriseMode
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Each security property sends its own CFG_GetSecurityParameters and picks one
					// field from the full reply.
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.EnterpriseMode);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/TLSSecurityEnabled", "Verifies the GetSecurityParameters for TLS Enabled")]
		public string AmtTlsSecurity
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.TLSEnabled);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/HWCryptoEnabled", "Verifies the GetSecurityParameters for HW Crypto enabled")]
		public string AmtHwCrypto
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.HWCryptoEnabled);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/NetworkSecurityEnabled", "Verifies the GetSecurityParameters for Network link")]
		public string AMTNetworkSecurity
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.NetworkInterfaceEnabled);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/SOLSecurityEnabled", "Verifies the GetSecurityParameters for SOL enabled.")]
		public string AmtSolSecurity
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.SOLEnabled);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/FirmwareUpdateEnabled", "Verifies the GetSecurityParameters for Firmware update enabled.")]
		public string AMTFirmwareUpdate
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.FWUpdateEnabled);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/LinkStateUp", "Verifies the GetSecurityParameters for Link up State")]
		public string AMTLinkStateUp
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.LinkIsUp);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/SecurityProvisioningState", "Verifies the GetSecurityParameters for Provisioning State")]
		public string AMTSecurityProvisioningState
		{
			get
			{
				using (new Tracer("AMT"))
				{
					return AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER.ProvisioningState);
				}
			}
		}

		[PvtAttribute("/AMT/MEI/ConfigServerPort", "Verifies the GetConfigServerInfo for port and address.")]
		public string AMTConfigServerPort
		{
			get
			{
				using (new Tracer("AMT"))
				{
					// Needs major version 6 or later.
					if (IsCommandSupported("6", VersionCompareOp.GreaterThanOrEqual))
					{
						var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_CONFIG_SERVER_DATA_RESPONSE>(CMD_CFG_GET_CONFIG_SERVER_DATA, RSP_CFG_GET_CONFIG_SERVER_DATA, "CFG_GetConfigServerData");
						if (nullableValue != null)
						{
							AmtCmdRspStructures.CFG_GET_CONFIG_SERVER_DATA_RESPONSE responseObj = nullableValue.Value;
							if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
							{
								// Port number printed with the invariant culture.
								return responseObj.ServerPort.ToString(CultureInfo.InvariantCulture);
							}
							Logger.Write("CFG_GetConfigServerData call was not successful. Error code = " + responseObj.Status, THIS_MODULE, 3);
						}
						return "Unable to detect Config Server status";
					}
					return "Unable to detect server port. This API is not supported on this platform.";
				}
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Takes the firmware major version from BIOS data, not from a firmware command, and prints
		/// it as an invariant decimal string so IsCommandSupported can parse it back.
		/// </summary>
		private static string GetAmtVersion()
		{
			return BIOS.Instance.Type131MeFwMajorVersion.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The reply has a fixed part followed by a variable number of version entries.
		/// PerformCommand returns the fixed part as a struct plus a pointer to the raw reply, and
		/// the entries are copied out by walking that pointer. The first entry whose description
		/// contains versionType supplies the answer.
		/// </summary>
		private static string GetAMTCodeVersions(string versionType)
		{
			try
			{
				IntPtr rawResponse;
				var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.PARTIAL_CFG_GET_CODE_VERSIONS_RESPONSE>(CMD_CFG_GET_CODE_VERSIONS, RSP_CFG_GET_CODE_VERSIONS, "CFG_GetCodeVersions", out rawResponse);
				// Both are needed: the struct gives VersionsCount, and the raw pointer is the only
				// way to reach the entries after it.
				if (nullableValue != null && rawResponse != IntPtr.Zero)
				{
					AmtCmdRspStructures.PARTIAL_CFG_GET_CODE_VERSIONS_RESPONSE partialObj = nullableValue.Value;
					var responseObj = new AmtCmdRspStructures.CFG_GET_CODE_VERSIONS_RESPONSE
					{
						BiosVersion = partialObj.BiosVersion,
						Header = partialObj.Header,
						Status = partialObj.Status,
						VersionsCount = partialObj.VersionsCount,
						Versions = new AmtCmdRspStructures.PT_VERSION_TYPE[(int)partialObj.VersionsCount]
					};

					// The version entries follow the fixed part of the response in memory.
					IntPtr versionPtr = new IntPtr(rawResponse.ToInt64() + Marshal.SizeOf((object)partialObj));
					// Each step advances by the size of one PT_VERSION_TYPE: with a fixed part of
					// H bytes and entries of E bytes, entry i is read at rawResponse + H + i*E.
					for (uint index = 0; index < partialObj.VersionsCount; index++)
					{
						responseObj.Versions[(int)index] = (AmtCmdRspStructures.PT_VERSION_TYPE)Marshal.PtrToStructure(versionPtr, typeof(AmtCmdRspStructures.PT_VERSION_TYPE));
						versionPtr = new IntPtr(versionPtr.ToInt64() + Marshal.SizeOf((object)responseObj.Versions[0]));
					}
					Marshal.FreeHGlobal(rawResponse);

					// Status is checked only after the entries are copied; a non-success status
					// falls through to the "Unable" text.
					if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
					{
						for (int index = 0; index < responseObj.VersionsCount; index++)
						{
							AmtCmdRspStructures.PT_VERSION_TYPE version = responseObj.Versions[index];
							// Description carries an explicit length, so only that many bytes are
							// decoded, and padding in the buffer is ignored.
							string description = Encoding.ASCII.GetString(version.Description.Str, 0, (int)version.Description.Length);
							// Substring match, first entry in firmware order wins; the version
							// text is decoded the same length-limited way.
							if (description.Contains(versionType))
							{
								return Encoding.ASCII.GetString(version.Version.Str, 0, (int)version.Version.Length);
							}
						}
					}
				}
				// Covers a null reply, a zero pointer, a non-success status and a list with no
				// matching entry.
				return "Unable to detect " + versionType;
			}
			catch (Exception ex)
			{
				// Any exception, marshalling errors included, is logged with the default category
				// and priority and gives the same fallback text.
				Logger.Write("Exception thrown in CFG_GetCodeVersions, caller: CFG_GetCodeVersions--" + ex.Message);
				return "Unable to detect " + versionType;
			}
		}

		/// <summary>
		/// Sends CFG_GetSecurityParameters and returns one field chosen by secParam, either as
		/// "Enabled"/"Disabled" or, for the provisioning state, as the enum name.
		/// </summary>
		private static string AMTCheckSecurityParams(SECURITY_TYPE_PARAMETER secParam)
		{
			using (new Tracer("AMT"))
			{
				var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_SECURITY_PARAMETERS_RESPONSE>(CMD_CFG_GET_SECURITY_PARAMETERS, RSP_CFG_GET_SECURITY_PARAMETERS, "CFG_GetSecurityParameters");
				if (nullableValue != null)
				{
					AmtCmdRspStructures.CFG_GET_SECURITY_PARAMETERS_RESPONSE responseObj = nullableValue.Value;
					if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
					{
						switch (secParam)
						{
							case SECURITY_TYPE_PARAMETER.FWUpdateEnabled:
								return AmtBoolToStringValue(responseObj.FWUpdateEnabled);
							case SECURITY_TYPE_PARAMETER.HWCryptoEnabled:
								return AmtBoolToStringValue(responseObj.HWCryptoEnabled);
							case SECURITY_TYPE_PARAMETER.IDEREnabled:
								return AmtBoolToStringValue(responseObj.IDEREnabled);
							case SECURITY_TYPE_PARAMETER.KvmEnabled:
								return AmtBoolToStringValue(responseObj.KvmEnabled);
							case SECURITY_TYPE_PARAMETER.LinkIsUp:
								return AmtBoolToStringValue(responseObj.LinkIsUp);
							case SECURITY_TYPE_PARAMETER.NetworkInterfaceEnabled:
								return AmtBoolToStringValue(responseObj.NetworkInterfaceEnabled);
							case SECURITY_TYPE_PARAMETER.SOLEnabled:
								return AmtBoolToStringValue(responseObj.SOLEnabled);
							case SECURITY_TYPE_PARAMETER.TLSEnabled:
								return AmtBoolToStringValue(responseObj.TLSEnabled);
							case SECURITY_TYPE_PARAMETER.EnterpriseMode:
								return AmtBoolToStringValue(responseObj.EnterpriseMode);
							case SECURITY_TYPE_PARAMETER.ProvisioningState:
								// Returned as the enum name, not through AmtBoolToStringValue.
								return responseObj.ProvisioningState.ToString();
						}
					}
					// Reached for a non-success status and also for a secParam with no case above,
					// in which case the logged status is success.
					Logger.Write("AMTCheckSecurityParams() call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
				}
				return "Unable to detect security param: " + secParam;
			}
		}

		/// <summary>
		/// Sends one CFG_GetRedirectionState after a major-version-6 gate and reads a single bit of
		/// RedirectionFeaturesState for the requested feature.
		/// </summary>
		private static string GetRedirectionState(AMT_REDIRECTIONS redirection)
		{
			using (new Tracer("AMT"))
			{
				if (IsCommandSupported("6", VersionCompareOp.GreaterThanOrEqual))
				{
					var nullableValue = DetectionEngine.AmtCmdRsp.PerformCommand<AmtCmdRspStructures.CFG_GET_REDIRECTION_STATE_RESPONSE>(CMD_CFG_GET_REDIRECTION_STATE, RSP_CFG_GET_REDIRECTION_STATE, "CFG_GetRedirectionState");
					if (nullableValue != null)
					{
						AmtCmdRspStructures.CFG_GET_REDIRECTION_STATE_RESPONSE responseObj = nullableValue.Value;
						if (responseObj.Status == AMT_STATUS.AMT_STATUS_SUCCESS)
						{
							// "Unknown" survives only when redirection matches none of the three
							// cases.
							string state = "Unknown";
							switch (redirection)
							{
								case AMT_REDIRECTIONS.SOL:
									// Bit layout: 0x1 SOL, 0x2 IDER, 0x4 KVM; for example a state
									// of 0x5 gives SOL Enabled, IDER Disabled, KVM Enabled.
									state = (responseObj.RedirectionFeaturesState & 0x1) == 0x1 ? "Enabled" : "Disabled";
									break;
								case AMT_REDIRECTIONS.IDER:
									state = (responseObj.RedirectionFeaturesState & 0x2) == 0x2 ? "Enabled" : "Disabled";
									break;
								case AMT_REDIRECTIONS.KVM:
									state = (responseObj.RedirectionFeaturesState & 0x4) == 0x4 ? "Enabled" : "Disabled";
									break;
							}
							return state;
						}
						Logger.Write("CFG_GetRedirectionState call was not successful. Error code =  " + responseObj.Status, THIS_MODULE, 3);
					}
					return "Unable to detect state for " + redirection;
				}
				return "Unable to detect. This API is not supported on this platform.";
			}
		}

		/// <summary>
		/// Compares the firmware major version with verRequired as 16-bit integers, read afresh on
		/// every call. The comparison is numeric, so "11" &gt;= "7" is true, where an ordinal
		/// string comparison would put "11" first. An operator without a case leaves the result
		/// true.
		/// </summary>
		private static bool IsCommandSupported(string verRequired, VersionCompareOp versionOp)
		{
			string amtVersion = GetAmtVersion();
			bool supported = true;
			switch (versionOp)
			{
				case VersionCompareOp.LessThan:
					supported = Convert.ToInt16(amtVersion) < Convert.ToInt16(verRequired);
					break;
				case VersionCompareOp.LessThanOrEqual:
					supported = Convert.ToInt16(amtVersion) <= Convert.ToInt16(verRequired);
					break;
				case VersionCompareOp.GreaterThan:
					supported = Convert.ToInt16(amtVersion) > Convert.ToInt16(verRequired);
					break;
				case VersionCompareOp.GreaterThanOrEqual:
					supported = Convert.ToInt16(amtVersion) >= Convert.ToInt16(verRequired);
					break;
			}
			return supported;
		}

		/// <summary>
		/// Brand is bits 12–15 of the Info word: 0x2341 &amp; 0xF000 = 0x2000, shifted right by 12
		/// gives 2, "Standard". Values 6 to 15 read the same as 0.
		/// </summary>
		private static string MaskAMTBrands(uint fwUiInfo)
		{
			uint amtVal = (fwUiInfo & 0xF000) >> 12;
			Logger.Write("Got FW Info = " + fwUiInfo, THIS_MODULE, 3);
			Logger.Write("MaskAMTBrands() got amtVal = " + amtVal, THIS_MODULE, 3);
			switch (amtVal)
			{
				case 1:
					return "Full";
				case 3:
					return "L3";
				case 4:
					return "Local";
				case 2:
					return "Standard";
				case 0:
					return "No Brand";
				case 5:
					return "SBA";
				default:
					return "No Brand";
			}
		}

		private static string MaskAMTImageType(uint fwUiInfo)
		{
			// Image type is bits 8–11; 15 has its own name, and 5 to 14 fall to the default.
			uint amtVal = (fwUiInfo & 0x0F00) >> 8;
			Logger.Write("Got FW Info = " + fwUiInfo, THIS_MODULE, 3);
			Logger.Write("MaskAMTImageType() got amtVal = " + amtVal, THIS_MODULE, 3);
			switch (amtVal)
			{
				case 0:
					return "No ME";
				case 1:
					return "Ignition FW";
				case 2:
					return "ME Lite";
				case 3:
					// The names for 3 and 4 depend on the firmware generation: for Info 0x0402 the
					// value is 4, giving "ME 5MB" on version 10 and "ME Full SKU" on version 12.
					if (!IsCommandSupported("11", VersionCompareOp.GreaterThanOrEqual))
					{
						return "ME 1.5MB";
					}
					return "ME Small SKU";
				case 4:
					if (!IsCommandSupported("11", VersionCompareOp.GreaterThanOrEqual))
					{
						return "ME 5MB";
					}
					return "ME Full SKU";
				case 15:
					return "ME Test";
				default:
					return "No FW Image";
			}
		}

		private static string MaskAMTPV(uint fwUiInfo)
		{
			Logger.Write("Got FW Info = " + fwUiInfo, THIS_MODULE, 3);
			// Versions up to 10 get "Not Applicable" without looking at the bits; from 11 on, bit
			// 5 decides, so Info 0x20 gives 1, "PV True".
			if (IsCommandSupported("10", VersionCompareOp.LessThanOrEqual))
			{
				return "Not Applicable";
			}
			if (IsCommandSupported("11", VersionCompareOp.GreaterThanOrEqual))
			{
				uint amtVal = (fwUiInfo & 0x20) >> 5;
				Logger.Write("MaskAMTPV() got amtVal = " + amtVal, THIS_MODULE, 3);
				switch (amtVal)
				{
					case 0:
						return "PV False";
					case 1:
						return "PV True";
				}
			}
			return "No PV Type";
		}

		private static string MaskAMTSKUType(uint fwUiInfo)
		{
			// SKU type is bit 6 alone: Info 0x40 gives 1, "Super SKU", and 0x3F gives 0, "Regular
			// SKU".
			uint amtVal = (fwUiInfo & 0x40) >> 6;
			Logger.Write("Got FW Info = " + fwUiInfo, THIS_MODULE, 3);
			Logger.Write("MaskAMTSKUType() got amtVal = " + amtVal, THIS_MODULE, 3);
			switch (amtVal)
			{
				case 0:
					return "Regular SKU";
				case 1:
					return "Super SKU";
				default:
					return "No SKU";
			}
		}

		private static string MaskAMTPlatformType(uint fwUiInfo)
		{
			// Platform type is the low four bits, and only the single-bit values 1, 2, 4 and 8
			// have names; 0x2342 gives 2, "Desktop", while a combined value such as 3 gives "No
			// Platform type".
			uint amtVal = fwUiInfo & 0x0F;
			Logger.Write("FW Info = " + fwUiInfo, THIS_MODULE, 3);
			Logger.Write("MaskAMTPlatformType() got amtVal = " + amtVal, THIS_MODULE, 3);
			switch (amtVal)
			{
				case 1:
					return "Mobile";
				case 2:
					return "Desktop";
				case 4:
					return "Server";
				case 8:
					return "Workstation";
				default:
					return "No Platform type";
			}
		}

		/// <summary>
		/// Any value other than TRUE, including an unexpected raw number, maps to "Disabled".
		/// </summary>
		private static string AmtBoolToStringValue(AMT_BOOLEAN amtBoolVal)
		{
			if (amtBoolVal != AMT_BOOLEAN.TRUE)
			{
				return "Disabled";
			}
			return "Enabled";
		}

		#endregion

		#region Platform

		/// <summary>
		/// Takes one of two paths. When CPU.Instance.IsTylersburgIOH() is true, it checks the low
		/// three bits of the 32-bit register from GetStolenMemReg. Otherwise it reads one byte from
		/// the host bridge, choosing the register and mask from that bridge's device ID. It returns
		/// true only when every bit of the chosen mask is set.
		/// </summary>
		[PvtAttribute("/AMT/StolenMemory", "Verifes that the stolen memory bits are set correctly")]
		public bool StolenMemory
		{
			get
			{
				using (new Tracer("AMT"))
				{
					bool isSet = false;
					if (CPU.Instance.IsTylersburgIOH())
					{
						// The low three bits must all be set: a register value ending in 7 or F
						// passes, and one ending in 6 does not.
						if ((GetStolenMemReg() & 0x7) == 0x7)
						{
							isSet = true;
						}
					}
					else
					{
						uint register;
						byte mask;
						BdfEx hostBridge = new BdfEx(0, 0, 0, 0);
						// The 16-bit device ID at offset DID_OFFSET picks the check: 0x2A40 reads
						// byte 0xF0 with mask 0x1, and any other ID reads byte 0xF4 with mask 0x9.
						if (_pciExCfg.GetPciRegVal16(hostBridge, DID_OFFSET) == 0x2A40)
						{
							register = 0xF0;
							mask = 0x1;
						}
						else
						{
							register = 0xF4;
							mask = 0x9;
						}
						byte rawData = _pciExCfg.GetPciRegVal08(hostBridge, register);
						Logger.Write("Stolen Mem raw data: 0x" + rawData.ToString("X") + " Mask: 0x" + mask.ToString("X"), THIS_MODULE, 3);
						// Every mask bit must be set: 0x0B & 0x9 = 0x9 passes, and 0x08 & 0x9 =
						// 0x8 does not.
						if ((rawData & mask) == mask)
						{
							isSet = true;
						}
					}
					return isSet;
				}
			}
		}

		[PvtAttribute("/AMT/HeciDriverStatus", "Returns the status of the HECI driver (ServiceControllerStatus or NotFound.")]
		public string HeciDriverStatus
		{
			get
			{
				return PlatformService.GetServiceStatus(HECI_DRIVER_SVC, PlatformService.ServiceType.Driver);
			}
		}

		[PvtAttribute("/AMT/LmsServiceStatus", "Returns the status of the LMS service(ServiceControllerStatus or NotFound.")]
		public string LmsServiceStatus
		{
			get
			{
				return PlatformService.GetServiceStatus(LMS_SERVICE, PlatformService.ServiceType.Service);
			}
		}

		[PvtAttribute("/AMT/WaitForLmsSvcRunning", "Checks whether the LMS service is started, if not, checks every second while waiting a minimum of 5 seconds and a max of (210 seconds minus time since last system start) until it is, else fails.")]
		public string WaitForLmsSvcRunning
		{
			get
			{
				// The wait budget is the time left until 210,000 ms after system start: an uptime
				// of 60 s gives 150,000 ms and 209 s gives 1,000 ms, while 210 s or more keeps the
				// 5,000 ms default.
				ulong maxWait = 5000;
				ulong upTime = (ulong)PlatformService.GetUpTime().TotalMilliseconds;
				if (upTime < 210000)
				{
					maxWait = 210000 - upTime;
				}
				// Delegates to PlatformService.WaitForServiceStarted with a 1,000 ms poll
				// interval, not to the static method of the same name in this class.
				return PlatformService.WaitForServiceStarted(LMS_SERVICE, maxWait, 1000);
			}
		}

		/// <summary>
		/// Returns "Service not found", an immediate "Running", or the service status after polling
		/// every waitTime milliseconds until it runs or maxWait milliseconds have passed on
		/// GetTickCount64.
		/// </summary>
		public static string WaitForServiceStarted(string svcName, int maxWait, int waitTime)
		{
			using (new Tracer("AMT"))
			using (ServiceController service = PlatformService.FindService(svcName, PlatformService.ServiceType.Service))
			{
				if (service == null)
				{
					Logger.Write("Service not found: " + svcName, THIS_MODULE, 3);
					return "Service not found";
				}
				if (service.Status == ServiceControllerStatus.Running)
				{
					Logger.Write("Service already running: " + svcName, THIS_MODULE, 3);
					return ServiceControllerStatus.Running.ToString();
				}

				long now = (long)Pinvoke.GetTickCount64();
				long deadline = now + maxWait;
				int waited = 0;
				// The deadline is tested before each sleep, so the last sleep can end up to
				// waitTime after it: with maxWait 5000 and waitTime 1000 the loop sleeps five or
				// six times.
				while (service.Status != ServiceControllerStatus.Running && now <= deadline)
				{
					Thread.Sleep(waitTime);
					// ServiceController.Status is a snapshot until Refresh is called; without this
					// call the loop would never see the service start.
					service.Refresh();
					waited += waitTime;
					Logger.Write("Wait time: " + waited + ",  status: " + service.Status, THIS_MODULE, 3);
					now = (long)Pinvoke.GetTickCount64();
				}

				Logger.Write(string.Format("After waiting for {0} milliseconds, service {1} status is {2}.", maxWait, service.ServiceName, service.Status), THIS_MODULE, 3);
				// Returns the final status name even when the service is not running, for example
				// "StartPending", so callers must compare the text.
				return service.Status.ToString();
			}
		}

		private ulong GetStolenMemReg()
		{
			using (new Tracer("AMT"))
			{
				// Reads the 32-bit register at offset 0x280 of BdfEx(0, 8, 1); the uint is widened
				// to ulong on return.
				uint regValue = _pciExCfg.GetPciRegVal32(new BdfEx(0, 8, 1), 0x280);
				Logger.Write(string.Format("Stolen Mem at address  is 0x{0:X8}", regValue), THIS_MODULE, 3);
				return regValue;
			}
		}

		#endregion

		/// <summary>
		/// Success is 0, and the other codes fall in two ranges, 0x3001–0x3007 and 0x4001–0x400C.
		/// </summary>
		public enum Status : int
		{
			Success = 0,
			UnAuthorizedSystemUser = 0x3001,
			MachineDoesNotSupportSba = 0x3002,
			MachineIsAlreadyConfigured = 0x3003,
			MachineIsAlreadyUnconfigured = 0x3004,
			UnAuthorizedSbaFwUser = 0x3005,
			MaxLimitReached = 0x3006,
			Expired = 0x3007,
			MeiDllInternalError = 0x4001,
			MeiDllBadFormat = 0x4002,
			MeiDllNotFound = 0x4003,
			MeiDllFunctionNotFound = 0x4004,
			MeiDllInvalidParameter = 0x4005,
			MeiDllMemoryAllocationError = 0x4006,
			MeiDllFwConnectionError = 0x4007,
			MeiDllFwInternalError = 0x4008,
			MeiDllFwReturnMalformedData = 0x4009,
			MeiDllFwReturnStatusNotFound = 0x400A,
			MeiDllFwReturnStatusNotReady = 0x400B,
			MeiDllFwReturnStatusBlockingComponent = 0x400C,
		}
	}
}
