/*
 * Numeric codes exchanged with the management-engine firmware: command and reply identifiers,
 * status codes, and the values found in feature, provisioning and platform responses. Each enum
 * keeps the default int underlying type, so it is four bytes when marshalled. Member values must
 * match the numbers the firmware sends, not their order in the source. Casting a number that has
 * no member still succeeds in C#, and the result prints as the bare number.
 */
using System;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    /// <summary>
    /// A two-state boolean with explicit 0 and 1; any other nonzero number casts to an unnamed
    /// value rather than to AMT_TRUE.
    /// </summary>
    public enum AMT_BOOLEAN
    {
        AMT_FALSE = 0,
        AMT_TRUE = 1,
        /// <summary>Another name for AMT_TRUE.</summary>
        TRUE = AMT_TRUE
    };

    /// <summary>
    /// Firmware update command codes come in pairs: each request has an even value, and its reply
    /// is the next odd value, so FWU_GET_INFO 0x8 is answered by FWU_GET_INFO_REPLY 0x9.
    /// </summary>
    public enum FWU_CMD_TYPE
    {
        FWU_GET_VERSION = 0x0,
        FWU_GET_VERSION_REPLY = 0x1,
        FWU_START = 0x2,
        FWU_START_REPLY = 0x3,
        FWU_DATA = 0x4,
        FWU_DATA_REPLY = 0x5,
        FWU_END = 0x6,
        FWU_END_REPLY = 0x7,
        FWU_GET_INFO = 0x8,
        FWU_GET_INFO_REPLY = 0x9,
        FWU_GET_FEATURE_STATE = 0xA,
        FWU_GET_FEATURE_STATE_REPLY = 0xB,
        FWU_GET_FEATURE_CAPABILITY = 0xC,
        FWU_GET_FEATURE_CAPABILITY_REPLY = 0xD,
        FWU_GET_PLATFORM_TYPE = 0xE,
        FWU_GET_PLATFORM_TYPE_REPLY = 0xF,
        FWU_VERIFY_OEMID = 0x10,
        FWU_VERIFY_OEMID_REPLY = 0x11,

        /// <summary>
        /// Sits outside the paired range 0x0 to 0x11, so it is not the reply to any request code
        /// listed here.
        /// </summary>
        FWU_INVALID_REPLY = 0xFF,
    }

    /// <summary>
    /// Values 5 through 14 have no member, so a reading in that range casts to an unnamed
    /// IMAGE_TYPE and prints as its number.
    /// </summary>
    public enum IMAGE_TYPE
    {
        NO_ME = 0,
        IGNITION_FW = 1,
        ME_LITE = 2,
        ME_FULL_4MB = 3,
        ME_FULL_8MB = 4,
        ME_TEST = 15
    };

    /// <summary>
    /// Used in Response to command GET_AMT_FEATURE
    /// </summary>
    public enum AMT_FW_INFO
    {
        /// <summary>
        /// Members are numbered 0 to 4 explicitly, so reordering them in the source does not change
        /// the number each name stands for.
        /// </summary>
        Brand = 0,
        ImageType = 1,
        PV = 2,
        PlatformType = 3,
        SKUType = 4,
        /// <summary>Another name for SKUType.</summary>
        SkuType = SKUType
    };

    public enum AMT_PLATFORMS
    {
        /// <summary>
        /// Brand values run from 0 to 5 with NoBrand as 0, so a zero reading maps to NoBrand rather
        /// than to an unnamed value.
        /// </summary>
        NoBrand = 0,
        Full = 0x01,
        StandardMng = 0x02,
        L3Mng = 0x03,
        LocalMng = 0x04,
        SBA = 0x05
    }

    /// <summary>
    /// AMT status .NET Implementation
    /// </summary>
    public enum AMT_STATUS
    {
        /// <summary>
        /// Zero is success, but 0x202 and 0x203 also report a completed operation, so a plain
        /// comparison with AMT_STATUS_SUCCESS treats those two as failures.
        /// </summary>
        AMT_STATUS_SUCCESS                                                  =	(0x00000000),	/* Success												*/
        AMT_STATUS_INTERNAL_ERROR                                           =	(0x00000001),	/* Internal error										*/
        AMT_STATUS_NOT_READY                                                =	(0x00000002),	/* System is not ready - Not activated or invalid configuration state	*/
        AMT_STATUS_INVALID_AMT_MODE                                         =	(0x00000003),	/* Invalid AMT operational mode											*/
        AMT_STATUS_INVALID_MESSAGE_LENGTH                                   =	(0x00000004),	/* Invalid received message length										*/
        AMT_STATUS_TABLE_FINGERPRINT_NOT_AVAILABLE                          =	(0x00000005),	/* Required table not available on the platform							*/
        AMT_STATUS_INTEGRITY_CHECK_FAILED                                   =	(0x00000006),	/* Message integrity check failed										*/
        /// <summary>
        /// The numbering skips 0x08 after this member, so a status of 8 casts to an unnamed value.
        /// </summary>
        AMT_STATUS_UNSUPPORTED_ISVS_VERSION                                 =	(0x00000007),	/* Requested ISVS version not supported	by the platform					*/
        AMT_STATUS_INVALID_REGISTRATION_DATA                                = (0x00000009),	/* Invalid registration data											*/
        AMT_STATUS_APPLICATION_DOES_NOT_EXIST                               = (0x0000000A),	/* Application does not exist											*/
        AMT_STATUS_NOT_ENOUGH_STORAGE                                       = (0x0000000B),	/* Not enough storage to hold the requested data						*/
        AMT_STATUS_INVALID_NAME                                             = (0x0000000C),	/* Invalid name provided												*/
        AMT_STATUS_BLOCK_DOES_NOT_EXIST                                     = (0x0000000D),	/* Desired block does not exist											*/
        AMT_STATUS_INVALID_BYTE_OFFSET                                      = (0x0000000E),	/* Provided byte offset out of block's boundaries						*/
        AMT_STATUS_INVALID_BYTE_COUNT                                       = (0x0000000F),	/* Provided number of bytes will go beyond block's boundaries			*/
        AMT_STATUS_NOT_PERMITTED                                            = (0x00000010),	/* Action is not permitted												*/
        AMT_STATUS_NOT_OWNER                                                = (0x00000011),	/* Client (host) does not own the specified item						*/
        AMT_STATUS_BLOCK_LOCKED_BY_OTHER                                    = (0x00000012),	/* Block is locked by another host										*/
        AMT_STATUS_BLOCK_NOT_LOCKED                                         = (0x00000013),	/* Block is not locked													*/
        AMT_STATUS_INVALID_GROUP_PERMISSIONS                                = (0x00000014),	/* Invalid group permissions flags provided								*/
        AMT_STATUS_GROUP_DOES_NOT_EXIST                                     = (0x00000015),	/* Group does not exist													*/
        AMT_STATUS_INVALID_MEMBER_COUNT                                     = (0x00000016),	/* Invalid number of members in the group								*/
        AMT_STATUS_MAX_LIMIT_REACHED                                        = (0x00000017),	/* Cannot create any more AMT objects									*/
        AMT_STATUS_INVALID_AUTH_TYPE                                        = (0x00000018),	/* Invalid authentication type used										*/
        AMT_STATUS_AUTHENTICATION_FAILED                                    = (0x00000019),	/* User authentication failed											*/
        AMT_STATUS_INVALID_DHCP_MODE                                        = (0x0000001A),	/* Invalid IPv4 DHCP mode												*/
        AMT_STATUS_INVALID_IP_ADDRESS                                       = (0x0000001B),	/* Invalid IPv4 address or IPv4 address operation is illegal			*/
        AMT_STATUS_INVALID_DOMAIN_NAME                                      = (0x0000001C),	/* Invalid domain name													*/
        AMT_STATUS_UNSUPPORTED_VERSION                                      = (0x0000001D),	/* Unsupported protocol version											*/
        AMT_STATUS_REQUEST_UNEXPECTED                                       = (0x0000001E),	/* Framework received an unexpected command								*/
        AMT_STATUS_INVALID_TABLE_TYPE                                       = (0x0000001F),	/* Invalid table type													*/
        AMT_STATUS_INVALID_PROVISIONING_MODE                                = (0x00000020),	/* Invalid provisioning mode											*/
        AMT_STATUS_UNSUPPORTED_OBJECT                                       = (0x00000021),	/* Unsupported object													*/
        AMT_STATUS_INVALID_TIME                                             = (0x00000022),	/* Invalid time															*/
        AMT_STATUS_INVALID_INDEX                                            = (0x00000023),	/* Invalid index														*/
        AMT_STATUS_INVALID_PARAMETER                                        = (0x00000024),	/* Invalid input parameter												*/
        AMT_STATUS_INVALID_NETMASK                                          = (0x00000025),	/* Invalid netmask														*/
        AMT_STATUS_FLASH_WRITE_LIMIT_EXCEEDED                               = (0x00000026),	/* Number of writes to flash exceeded the maximum allowed				*/

        /// <summary>
        /// 0x27 and 0x28 are unassigned before this member, so the first block runs to 0x26 and
        /// resumes from 0x29 to 0x34.
        /// </summary>
        AMT_STATUS_PROPOSE_ANOTHER_VERSION                                  = (0x00000029),	/* Requested to propose another version									*/
        AMT_STATUS_INVALID_PID_FORMAT                                       = (0x0000002A),	/* Invalid Provisioning Server IP ddress								*/
        AMT_STATUS_INVALID_PPS_FORMAT                                       = (0x0000002B),	/* Invalid Provisioning Server IP Port									*/
        AMT_STATUS_BIST_COMMAND_BLOCKED                                     = (0x0000002C),	/* BuildIssScript command blocked, because of unsufficient ME SKU		*/
        AMT_STATUS_CONNECTION_FAILED                                        = (0x0000002D),	/* Connection failed													*/
        AMT_STATUS_CONNECTION_TOO_MANY                                      = (0x0000002E),	/* Connection reached maximum capacity (e.g Too many HTTP sessions)		*/
        AMT_STATUS_RNG_GENERATION_IN_PROGRESS                               = (0x0000002F),	/* RNG in progress														*/
        AMT_STATUS_RNG_NOT_READY                                            = (0x00000030),	/* RNG not ready														*/
        AMT_STATUS_CERTIFICATE_NOT_READY                                    = (0x00000031),	/* Cetrificate not ready												*/
        AMT_STATUS_AUDIT_RECORD_NOT_PRESENT                                 = (0x00000032),	/* Audit record not requested or present								*/
        AMT_STATUS_REDIRECTION_IN_PROGRESS                                  = (0x00000033),	/* Redirection has started												*/
        AMT_STATUS_IP_SYNC_ENABLED                                          = (0x00000034),	/* IP sync already enabled												*/

        /// <summary>
        /// Codes from 0x200 upward form a separate block; 0x202 and 0x203 both describe a completed
        /// IP address change and differ only in the DDNS outcome.
        /// </summary>
        AMT_STATUS_REMOTE_ACCESS_NOT_GRANTED                                = (0x00000200),	/* Remote access not granted											*/
        AMT_STATUS_REMOTE_ACCESS_HOST_VPN_IS_DISABLED                       = (0x00000201),	/* Host-based VPN disabled												*/
        AMT_STATUS_SUCCESS_WITHOUT_DDNS                                     = (0x00000202),	/* Successfully managed IP address change with failure to DDNS update         */
        AMT_STATUS_SUCCESS_WITH_DDNS                                        = (0x00000203),	/* Successfully managed IP address change                                     */

        /// <summary>
        /// This is the only code defined between 0x204 and 0x7FF.
        /// </summary>
        AMT_STATUS_DISABLED_BY_POLICY                                       = (0x00000400),	/* Feature disabled by policy											*/

        /// <summary>
        /// Base of the network-interface block, listed as a member itself; the codes below add a
        /// small offset to it, for example AMT_STATUS_INVALID_HANDLE is 0x800 + 5 = 0x805.
        /// </summary>
        AMT_STATUS_NETWORK_IF_ERROR_BASE                                    = (0x00000800),	/* Network Interface Error Base											*/
        AMT_STATUS_INVALID_HANDLE                                           = (0x00000805),	/* Invalid handle														*/
        AMT_STATUS_INVALID_PASSWORD                                         = (0x00000806),	/* Invalid password														*/
        AMT_STATUS_DATA_MISSING                                             = (0x00000809),	/* Required data missing												*/
        AMT_STATUS_DUPLICATE                                                = (0x0000080A),	/* Duplicate															*/
        AMT_STATUS_UNSUPPORTED                                              = (0x00000812),	/* Unsupported															*/
        AMT_STATUS_NOT_FOUND                                                = (0x00000814),	/* Not found															*/
        AMT_STATUS_NO_ASSOCIATION                                           = (0x00000818),	/* Already dissassociated												*/
        AMT_STATUS_AUDIT_FAIL                                               = (0x0000081B),	/* Internal error logging audit record									*/
        AMT_STATUS_BLOCKING_COMPONENT                                       = (0x0000081C),	/* Component that esists on the system blocks command					*/
        AMT_STATUS_DESTINATION_UNREACHABLE                                  = (0x0000081D),	/* Network Destination unreachable/ Unable to access Autorefresh URL.	*/
        AMT_STATUS_UPDATE_IN_PROGRESS                                       = (0x0000081E),	/* Software downlod in progress											*/
        AMT_STATUS_INVALID_ID                                               = (0x0000081F),	/* Invalid ID															*/
        AMT_STATUS_DELETED                                                  = (0x00000820),	/* Already deleted														*/

        /// <summary>
        /// The IPv6 codes are consecutive from 0x9C4 to 0x9C9, which is 2500 to 2505 in decimal.
        /// </summary>
        AMT_STATUS_IPV6_INTERFACE_DISABLED                                  = (0x000009C4),	/* IPv6 interface is disabled											*/
        AMT_STATUS_INTERFACE_DOES_NOT_EXIST                                 = (0x000009C5),	/* Interface not available or does not exist							*/
        AMT_STATUS_IPV6_ILLEGAL_INTERFACE_ID                                = (0x000009C6),	/* Illegal interface ID for the IPv6 address							*/
        AMT_STATUS_IPV6_ILLEGAL_STATIC_ADDRESS                              = (0x000009C7),	/* Illegal static IPv6 address											*/
        AMT_STATUS_IPV6_ILLEGAL_ROUTER_ADDRESS                              = (0x000009C8),	/* Illegal IPv6 router address											*/
        AMT_STATUS_IPV6_ILLEGAL_DNS_ADDRESS                                 = (0x000009C9),	/* Illegal IPv6 DNS address												*/

        /// <summary>
        /// Like the network base, this is a base listed as a member; no codes are defined between
        /// 0x1001 and 0x8000.
        /// </summary>
        AMT_STATUS_SDK_DEFINED_ERROR_BASE                                   = (0x00001000),	/* SDK-Defined Error Base												*/

        /// <summary>
        /// The 0x8001 to 0x8008 block has no per-member comments and includes names without the
        /// AMT_STATUS_ prefix; INVALID_PARAMETER (0x8001) and AMT_STATUS_INVALID_PARAMETER (0x24)
        /// are different values, and so are AMT_INTERNAL_ERROR and AMT_STATUS_INTERNAL_ERROR.
        /// </summary>
        INVALID_PARAMETER                                                   = (0x00008001),
        MEMORY_ALLOCATION_ERROR                                             = (0x00008002),
        AMT_CONNECTION_ERROR                                                = (0x00008003),
        AMT_INTERNAL_ERROR                                                  = (0x00008004),
        AMT_RETURN_MALFORMED_DATA                                           = (0x00008005),
        AMT_RETURN_STATUS_NOT_FOUND                                         = (0x00008006),
        AMT_RETURN_STATUS_NOT_READY                                         = (0x00008007),
        /// <summary>
        /// Likewise differs from AMT_STATUS_BLOCKING_COMPONENT, which is 0x81C.
        /// </summary>
        AMT_RETURN_STATUS_BLOCKING_COMPONENT                                = (0x00008008),
    }

    public enum AMT_REDIRECTIONS
    {
        /// <summary>
        /// KVM, IDER and SOL also appear as enabled flags in SECURITY_TYPE_PARAMETER with different
        /// numbers (8, 5 and 4), so the two enums cannot be cast into each other.
        /// </summary>
        KVM = 0,
        IDER = 1,
        SOL = 2
    }

    /// <summary>
    /// Used in response to command GET_PROVISIONING_MODE_TYPE
    /// </summary>
    public enum CFG_CONTROL_MODE
    {
        /// <summary>
        /// Control modes run from 0 to 2 with None as 0, so a zeroed response reads as None.
        /// </summary>
        None = 0,
        Client = 1,
        Admin = 2
    }

    /// <summary>
    /// Used in response to command GET_PROVISIONING_MODE_TYPE
    /// </summary>
    public enum CFG_EHBC_STATE
    {
        /// <summary>
        /// Has the same 0/1 shape as AMT_BOOLEAN but is a distinct type, so comparing one with the
        /// other needs a cast.
        /// </summary>
        Disabled = 0,
        Enabled = 1
    }

    /// <summary>
    /// Used in response to command GET_PROVISIONING_MODE_TYPE
    /// </summary>
    public enum CFG_PROVISIONING_MODE
    {
        /// <summary>
        /// Provisioning modes run from 0 to 3 with None as 0, so a zeroed reply reads as None.
        /// </summary>
        None = 0,
        Enterprise = 1,
        Smb = 2,
        Remote = 3
    }

    /// <summary>
    /// Used in response to command GET_PROVISIONING_STATE_TYPE
    /// </summary>
    public enum CFG_PROVISIONING_STATE
    {
        /// <summary>
        /// Pre, In and Post are 0, 1 and 2 here and in ENDOFPOSTSTATES; the two enums share numbers
        /// but are distinct types, so passing one where the other is expected needs an explicit
        /// cast.
        /// </summary>
        Pre = 0,
        In = 1,
        Post = 2 
    }

    /// <summary>
    /// Used in Response to command GET_AMT_FEATURE
    /// </summary>
    public enum ENDOFPOSTSTATES
    {
        Pre = 0,
        In = 1,
        Post = 2 
    }

    /// <summary>
    /// Used in Response to command GET_AMT_FEATURE
    /// </summary>
    public enum PLATFORM_TYPE
    {
        /// <summary>
        /// Each value is a single bit (1, 2, 4, 8), but the enum has no Flags attribute, so a
        /// combined reading such as 0x05 has no name, ToString prints 5, and a switch over the
        /// members matches no case.
        /// </summary>
        Mobile = 0x01,
        Desktop = 0x02,
        Server = 0x04,
        Workstation = 0x08
    }

    /// <summary>
    /// Used in Response to command GET_AMT_FEATURE
    /// </summary>
    public enum PV_TYPE
    {
        /// <summary>
        /// PV_False is 0 and PV_True is 1, the same numbering as AMT_BOOLEAN.
        /// </summary>
        PV_False = 0,
        PV_True = 1
    }

    public enum SECURITY_TYPE_PARAMETER
    {
        /// <summary>
        /// Only TLSEnabled has an explicit value and the rest follow implicitly, so EnterpriseMode
        /// is 9; inserting or reordering a member shifts every value after it.
        /// </summary>
        TLSEnabled = 0,
        HWCryptoEnabled,
        ProvisioningState,
        NetworkInterfaceEnabled,
        SOLEnabled,
        IDEREnabled,
        FWUpdateEnabled,
        LinkIsUp,
        KvmEnabled,
        EnterpriseMode
    }

    /// <summary>
    /// Used in Response to command GET_AMT_FEATURE
    /// </summary>
    public enum SKU_TYPE
    {
        /// <summary>
        /// RegularSKU is 0, so a zeroed field reads as the regular SKU.
        /// </summary>
        RegularSKU = 0,
        SuperSKU = 1
    }

    public enum VersionCompareOp
    {
        /// <summary>
        /// The values are implicit, 0 to 4 in this order, so any code that stores or compares these
        /// numbers depends on the order staying as written.
        /// </summary>
        LessThan,
        GreaterThan,
        Equal,
        LessOrEqual,
        GreaterOrEqual,

        /// <summary>
        /// Other names of the members above, with the same values.
        /// </summary>
        LessThanOrEqual = LessOrEqual,
        GreaterThanOrEqual = GreaterOrEqual,
        LT = LessThan,
        GT = GreaterThan,
        LT_EQUAL = LessOrEqual,
        GT_EQUAL = GreaterOrEqual
    }
}
