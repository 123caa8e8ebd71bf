/*
 * Declares the fixed binary layouts of firmware command replies and the request and response ID
 * pairs used to ask for them. Each PTHI reply struct starts with a 12-byte PTHI_MESSAGE_HEADER and
 * uses Pack = 1, so Marshal.PtrToStructure can map it directly over a received byte buffer, as
 * AmtCommand.PerformCommand does. Field order, sizes and SizeConst values must therefore match the
 * wire format exactly, because reordering or resizing a field shifts every field after it. Each
 * request is sent under one ID, and its reply is checked against the paired response ID.
 */
using System.Runtime.InteropServices;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public class AmtCmdRspStructures
    {
        /// <summary>
        /// Fixes the size of the BiosVersion array in PARTIAL_CFG_GET_CODE_VERSIONS_RESPONSE, so
        /// VersionsCount starts 65 bytes after Status.
        /// </summary>
        public const int BIOS_VERSION_LEN = 65;
        public const int UNICODE_STRING_LEN = 20;   //!< The length of the AMT_UNICODE_STRING's string in bytes
        /// <summary>
        /// The SizeConst on AMT_ANSI_STRING.buffer and PT_UNICODE_STRING.Str is the literal 20, not
        /// these constants, so changing a constant here does not change either layout.
        /// </summary>
        public const int ANSI_STRING_LEN = 20;      //!< length of the AMT_ANSI_STRING's AnsiString buffer
        public const int MAC_ADDRESS_LEN = 6;
        public const int CFG_IP_ADDRESS_LEN = 46;

        /// <summary>
        /// Bit masks for CFG_GET_REDIRECTION_STATE_RESPONSE.RedirectionFeaturesState. For example,
        /// a state of 0x5 has SOL and KVM set and IDER clear.
        /// </summary>
        public const uint SOL_REDIRECTION_MASK = 0x1; // IPS_KVMRedirectionSettingData.SOL
        public const uint IDER_REDIRECTION_MASK = 0x2; // IPS_KVMRedirectionSettingData.IDER
        public const uint KVM_REDIRECTION_MASK = 0x4; // IPS_KVMRedirectionSettingData.KVM

        #region Command ID / Response ID

        /// <summary>
        /// Each response ID is its request ID plus 0x00800000, so 0x0400001A is answered by
        /// 0x0480001A and 0x05000004 by 0x05800004. AmtCommand.VerifyResponse rejects a reply whose
        /// ID field differs from the expected response ID.
        /// </summary>
        public const uint CFG_CODE_VERSIONS_REQUEST_ID = 0x0400001A;
        public const uint CFG_CODE_VERSIONS_RESPONSE_ID = 0x0480001A;

        public const uint CFG_COUNTER_REQUEST_ID = 0x05000004;
        public const uint CFG_COUNTER_RESPONSE_ID = 0x05800004;

        public const uint CFG_ENDOFPOST_REQUEST_ID = 0x04000020;
        public const uint CFG_ENDOFPOST_RESPONSE_ID = 0x04800020;

        public const uint CFG_PROVISIONING_MODE_REQUEST_ID = 0x04000008;
        public const uint CFG_PROVISIONING_MODE_RESPONSE_ID = 0x04800008;

        public const uint CFG_PROVISIONING_STATE_REQUEST_ID = 0x04000011;
        public const uint CFG_PROVISIONING_STATE_RESPONSE_ID = 0x04800011;

        public const uint CFG_CONTROL_MODE_REQUEST_ID = 0x0400006B;
        public const uint CFG_CONTROL_MODE_RESPONSE_ID = 0x0480006B;

        public const uint CFG_EHBC_STATE_REQUEST_ID = 0x04000084;
        public const uint CFG_EHBC_STATE_RESPONSE_ID = 0x04800084;

        public const uint CFG_SECURITY_PARAMETERS_REQUEST_ID = 0x0400001B;
        public const uint CFG_SECURITY_PARAMETERS_RESPONSE_ID = 0x0480001B;

        public const uint CFG_CONFIG_SERVER_DATA_REQUEST_ID = 0x0400004E;
        public const uint CFG_CONFIG_SERVER_DATA_RESPONSE_ID = 0x0480004E;

        public const uint CFG_REDIRECTION_STATE_REQUEST_ID = 0x04000058;
        public const uint CFG_REDIRECTION_STATE_RESPONSE_ID = 0x04800058;

        public const uint CFG_FEATURE_STATUS_REQUEST_ID = 0x04000049;
        public const uint CFG_FEATURE_STATUS_RESPONSE_ID = 0x04800049;

        public const uint CFG_FQDN_REQUEST_ID = 0x04000056;
        public const uint CFG_FQDN_RESPONSE_ID = 0x04800056;

        public const uint CFG_LAN_INTERFACE_SETTING_REQUEST_ID = 0x04000048;
        public const uint CFG_LAN_INTERFACE_SETTING_RESPONSE_ID = 0x04800048;

        #endregion

        #region Structures

        /// <summary>
        /// Takes 22 bytes: a 2-byte length followed by a fixed 20-byte buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AMT_ANSI_STRING
        {
            public ushort length; // Length of AnsiString
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] buffer; //size (in bytes) must be UNICODE_STRING_LEN
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AMT_FULL_TEST_COUNTER_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public byte CounterValue; // Contains the unique Client Unplend Counter.
        }

        /// <summary>
        /// Describes the whole variable-length reply. Its arrays have no fixed size, so the bytes
        /// are read through PARTIAL_CFG_GET_CODE_VERSIONS_RESPONSE followed by the trailing
        /// entries.
        /// </summary>
        public struct CFG_GET_CODE_VERSIONS_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header; // PTHI protocol header
            public AMT_STATUS Status; // Result
            public byte[] BiosVersion; // BIOS Version.
            public uint VersionsCount; // Number of elements in the Versions parameter.
            public PT_VERSION_TYPE[] Versions; // AMT, ME, Flash, PCI ROM revision IDs; PT_VERSION_TYPE.
        };

        /// <summary>
        /// Ends at VersionsCount, the last field with a fixed offset. VersionsCount PT_VERSION_TYPE
        /// entries of 44 bytes each follow it in the buffer, and the PerformCommand overload with
        /// addressOfData lets a caller reach them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PARTIAL_CFG_GET_CODE_VERSIONS_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header; // PTHI protocol header
            public AMT_STATUS Status;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = BIOS_VERSION_LEN)]
            public byte[] BiosVersion; // BIOS Version.
            public uint VersionsCount; // Number of elements in the Versions parameter.
        }

        /// <summary>
        /// Takes 12 bytes: version at offset 0, Reserved at 2, Command at 4 and Length at 8.
        /// AmtCommand.CreateMemoryBuffer writes the same order, and VerifyResponse reads Reserved
        /// and Command from offsets 2 and 4.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PTHI_MESSAGE_HEADER
        {
            public PTHI_VERSION Version; // @brief PTHI version:  always set to 1.0 (0x0100 for little Endian)
            public ushort Reserved; // @brief  Must be 0
            public COMMAND_FMT Command; // @brief  All fields of the command code are 7 bits, except for the Moderation bit which is 1
            /// <summary>
            /// Counts the bytes after the header, not the header itself; CreateMemoryBuffer writes
            /// the payload length here, for example 0 for a command with no payload.
            /// </summary>
            public uint Length;
        };

        // @brief  PTHI version:  always set to 1.0 (0x0100 for little Endian)
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PTHI_VERSION
        {
            /// <summary>
            /// AmtCommand sends 1 as both the major and the minor number.
            /// </summary>
            public byte MajorNumber; //  bits 16-23 - major number (initially 1)
            public byte MinorNumber; //  bits  8-15 - minor number (initially 1)
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PT_UNICODE_STRING
        {
            public ushort Length; // Length of unicode string in bytes
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] Str; // size (in bytes) must be UNICODE_STRING_LEN
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PT_VERSION_TYPE
        {
            public PT_UNICODE_STRING Description; // The componet's name; for example, "ME Version" for MEI; printable string (language-neutral).
            public PT_UNICODE_STRING Version; // For example, "3.0.3.15" for the ME version; printable string (language-neutral).
        }

        /// <summary>
        /// CharSet applies only to string and char fields, and this struct has none, so ServerAddr
        /// and FQDN arrive as raw bytes in either case.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        public struct CFG_GET_CONFIG_SERVER_DATA_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public ushort ServerPort; // Actual configuration listener port number used by configuration server to receive configuraition commands
            /// <summary>
            /// A fixed 46-byte field whose text ends at the first zero byte, so readers must stop
            /// there instead of decoding all 46 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = CFG_IP_ADDRESS_LEN)]
            public byte[] ServerAddr; // NULL-terminated "signed" string indicating IPv4 address (#.#.#.#) or IPv6 address; used to send responses to configuration server
            public AMT_ANSI_STRING FQDN; // Fully Quallified Domain Name 
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_CONTROL_MODE_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public CFG_CONTROL_MODE ControlMode;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_EHBC_STATE_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public CFG_EHBC_STATE EHBCState;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_END_OF_POST_STATE_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public byte BiosMode;
        }

        //Retrieve feature status. This command returns the status of features related to WEB UI.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_FEATURE_STATUS_RESPONSE_WEB_UI_STATUS
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public uint RequestId; //Request ID of the one of the WEB UI commands(i.e.AMT_WEB_UI_GET_STATE)
            public AMT_BOOLEAN WEBUIstatus;
            public AMT_BOOLEAN Unused32bits1;
            public AMT_BOOLEAN Unused32bits2;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_FQDN_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header; // PTHI protocol header
            public AMT_STATUS Status; // Result
            public AMT_BOOLEAN SharedFQDN; // TRUE if the FQDN is shared
            public AMT_BOOLEAN DDNSUpdateEnabled; // TRUE if dynamic DNS update is enabled
            public uint DDNSPeriodicUpdateInterval; // Interval in hours 
            public uint DDNSTTL; // Time to Live in minutes
            public uint HostNameLength; // Length of HostName string in bytes
            public AMT_ANSI_STRING FQDN; // This string should be in ISO-Latin-1 character set (see CCITT T.50-1992 including Amendment 1, 1995, Table 6/T.50&Table 9/T.50, for ISO-Latin-1 (8859/1) character set; this character set is identical to ISO 8859/1 1987).
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_LAN_INTERFACE_SETTING_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status; // Result
            public AMT_BOOLEAN Enabled;
            public uint Ipv4Address;
            public AMT_BOOLEAN DhcpEnabled;
            public byte DhcpIpMode; // 0 - AMT In IP version 4, 1 - AMT In IP version 6
            public byte LinkStatus; // Link Status: 1 - Up 0 - Down
            /// <summary>
            /// Exactly MAC_ADDRESS_LEN (6) bytes, one per octet, in the order received.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAC_ADDRESS_LEN)]
            public byte[] MacAddress;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_PROVISIONING_MODE_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public CFG_PROVISIONING_MODE ProvisioningMode;
            public AMT_BOOLEAN LegacyMode;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_PROVISIONING_STATE_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public CFG_PROVISIONING_STATE ProvisioningState;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_REDIRECTION_STATE_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            /// <summary>
            /// Test this with the *_REDIRECTION_MASK constants rather than comparing the whole
            /// value, so each feature is read on its own.
            /// </summary>
            public uint RedirectionFeaturesState; // Describes the enabled redirection features.
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFG_GET_SECURITY_PARAMETERS_RESPONSE
        {
            public PTHI_MESSAGE_HEADER Header;
            public AMT_STATUS Status;
            public AMT_BOOLEAN EnterpriseMode; // TRUE indicates that platform is enterprise mode, Get only.
            public AMT_BOOLEAN TLSEnabled; // TRUE indicates that SL over TLS is enabled, Get only.
            public AMT_BOOLEAN HWCryptoEnabled; // TRUE indicates that the platform is using HW crypto accelerator, defaults to FALSE, Get only.
            public CFG_PROVISIONING_STATE ProvisioningState; // Provisioning state of the platform, Get only.
            public AMT_BOOLEAN NetworkInterfaceEnabled;
            public AMT_BOOLEAN SOLEnabled;
            public AMT_BOOLEAN IDEREnabled;
            public AMT_BOOLEAN FWUpdateEnabled;
            public AMT_BOOLEAN LinkIsUp;
            public AMT_BOOLEAN KvmEnabled;
            /// <summary>
            /// The Reserved fields count toward the marshaled size; removing them shortens what
            /// PtrToStructure reads from the reply.
            /// </summary>
            public AMT_BOOLEAN Reserved1;
            public AMT_BOOLEAN Reserved2;
            public AMT_BOOLEAN Reserved3;
            public AMT_BOOLEAN Reserved4;
            public AMT_BOOLEAN Reserved5;
            public AMT_BOOLEAN Reserved6;
            public AMT_BOOLEAN Reserved7;
        }

        //COMMAND_FMT structure, encodes the command, type, and format of a PTHI command.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        [System.Serializable]
        public struct COMMAND_FMT
        {
            /// <summary>
            /// Wraps the 4-byte command code at header offset 4; VerifyResponse reads that field as
            /// a uint and compares it with the expected response ID.
            /// </summary>
            public uint val;
        };

        //Retrieve the current status of the IDE-R and SOL channels.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FEATURE_REDIRECTION_SESSION_STATUS
        {
            public AMT_BOOLEAN IderOpen;
            public AMT_BOOLEAN SolOpen;
            public AMT_BOOLEAN Reserved;
        }

        /// <summary>
        /// Has no PTHI header: MessageId sits at offset 0, where
        /// AmtFirmwareUpdateCommand.VerifyResponse expects the request value plus one. That check
        /// accepts only replies of exactly 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FWU_MESSAGE_RESPONSE
        {
            public uint MessageId;
            public AMT_STATUS Status;
            public uint Info; // fw update code or partition id
        }

        #endregion   
    }
}
