/*
 * Runs a fixed series of firmware management queries once and caches the results as AMTData
 * entries, each holding the command name, the request bytes, the raw response bytes and a status
 * string. GetAmtCmdRspList starts collection while the cached list is empty. CollectAmtCmdRspPairs
 * then calls one of three SubmitAmtCmd overloads per query, running some queries only when the
 * firmware major version read from BIOS is high enough. Each overload sends its command, decodes a
 * status from the response and passes the result to the matching StoreCmdResp overload, which
 * rebuilds the request buffer and appends the entry to the shared static list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Intel.PVT.Detection;
using Intel.PVT.Detection.Platform.PlatformLib.ME;
using static Intel.PVT.Detection.Platform.PlatformLib.ME.AmtCmdRspStructures;

namespace PlatformDump
{
    public class AmtCmdRspListFactory
    {
        #region Members
        /// <summary>
        /// Shared static cache that StoreCmdResp fills in submission order; nothing here clears it,
        /// so entries last for the life of the process.
        /// </summary>
        private static readonly List<AMTData> AmtDataList = new List<AMTData>();
        /// <summary>
        /// Byte offset of the status field in responses to request/response-ID commands; the FWU
        /// command's status is read at offset 4 instead.
        /// </summary>
        private const int AMT_RESPONSE_STATUS_OFFSET = 12;
        private const int FWU_RESPONSE_STATUS_OFFSET = 4;
        /// <summary>
        /// One shared array instance, stored as the response bytes of every entry whose command
        /// threw.
        /// </summary>
        private static readonly byte[] ExceptionHandlingResp = new byte[4];
        private const string ByteArrayReturn = "ByteArrayReturn";
        #endregion Members

        public static List<AMTData> GetAmtCmdRspList()
        {
            // Collection runs only while the list is empty, normally on the first call; later
            // calls return the same list object.
            if (AmtDataList.Count == 0)
            {
                CollectAmtCmdRspPairs();
            }
            return AmtDataList;
        }

        #region private

        private static void CollectAmtCmdRspPairs()
        {
            // Firmware version 6 and later gets four extra configuration queries; the check is
            // numeric, so major version 7 against "6" with GT_EQUAL passes.
            if(IsCommandSupported("6", VersionCompareOp.GT_EQUAL))
            {
                SubmitAmtCmd<CFG_GET_CONTROL_MODE_RESPONSE>(67108971u, 75497579u, "CFG_GetControlMode");
                SubmitAmtCmd<CFG_GET_FQDN_RESPONSE>(67108950u, 75497558u, "CFG_GetFQDN");
                SubmitAmtCmd<CFG_GET_CONFIG_SERVER_DATA_RESPONSE>(67108942u, 75497550u, "CFG_GetConfigServerData");                
                SubmitAmtCmd<CFG_GET_REDIRECTION_STATE_RESPONSE>(67108952u, 75497560u, "CFG_GetRedirectionState");
            }
            if (IsCommandSupported("7", VersionCompareOp.GT_EQUAL))
            {
                SubmitAmtCmd<CFG_GET_EHBC_STATE_RESPONSE>(67108996u, 75497604u, "CFG_GetEHBCState");
                SubmitAmtCmd<AMT_FULL_TEST_COUNTER_RESPONSE>(83886084u, 92274692u, "AMT_GetFullTestCounter");
            }
            // This overload also sends an extra argument, here the four bytes of integer 1, and
            // the stored request includes it.
            SubmitAmtCmd<CFG_GET_LAN_INTERFACE_SETTING_RESPONSE>(67108936u, 75497544u, "CFG_GetLanInterfaceSettings_Wireless",
                                                                 BitConverter.GetBytes(1));
            SubmitAmtCmd<CFG_GET_PROVISIONING_MODE_RESPONSE>(67108872u, 75497480u, "CFG_GetProvisioningMode");
            SubmitAmtCmd<CFG_GET_PROVISIONING_STATE_RESPONSE>(67108881u, 75497489u, "CFG_GetProvisioningState");
            SubmitAmtCmd<CFG_GET_END_OF_POST_STATE_RESPONSE>(67108896u, 75497504u, "CFG_GetEndOfPostState");
            SubmitAmtCmd<CFG_GET_FEATURE_STATUS_RESPONSE_WEB_UI_STATUS>(67108937u, 75497545u, 
                                                                        "CFG_GetFeatureStatus_WebUIStatus", BitConverter.GetBytes(2));
            SubmitAmtCmd<CFG_GET_SECURITY_PARAMETERS_RESPONSE>(67108891u, 75497499u, "CFG_GetSecurityParameters");           
            SubmitAmtCmd<CFG_GET_CODE_VERSIONS_RESPONSE>(67108890u, 75497498u, "CFG_GetCodeVersions");
            // The FWU query is addressed by a command type instead of request/response IDs, and
            // its status is read at a different offset.
            SubmitAmtCmd<FWU_MESSAGE_RESPONSE>((FWU_CMD_TYPE)14, "FWU_GetPlatformType");
        }

        private static void SubmitAmtCmd<T>(uint reqID, uint resID, string cmdName) where T : struct
        {
            try
            {
                byte[] amtResponse = DetectionEngine.AmtCmdRsp.PerformCommand<T>(reqID, resID, cmdName, ByteArrayReturn);
                // A null response adds no entry, so the list can hold fewer entries than queries
                // sent.
                if (amtResponse != null)
                {
                    var tempTable = new byte[4];
                    // Four bytes are copied from offset 12, but ToInt16 reads only the first two;
                    // in little-endian order, bytes 01 00 give status 1, shown as its AMT_STATUS
                    // name or as the number if no member matches.
                    Buffer.BlockCopy(amtResponse, AMT_RESPONSE_STATUS_OFFSET, tempTable, 0, 4);
                    var status = (AMT_STATUS) BitConverter.ToInt16(tempTable, 0);
                    StoreCmdResp(amtResponse, reqID, resID, cmdName, status.ToString());
                }
            }
            catch (Exception e)
            {
                // Any failure, including a response too short for the status copy, still adds an
                // entry, with the exception message as its status.
                StoreCmdResp(ExceptionHandlingResp, reqID, resID, cmdName, "Exception: " + e.Message);
            }            
        }

        private static void SubmitAmtCmd<T>(uint reqID, uint resID, string cmdName, byte[] infoType) where T : struct
        {
            try
            {
                byte[] amtResponse = DetectionEngine.AmtCmdRsp.PerformCommand<T>(reqID, resID, cmdName, infoType, ByteArrayReturn);
                if (amtResponse != null)
                {
                    var tempTable = new byte[4];
                    Buffer.BlockCopy(amtResponse, AMT_RESPONSE_STATUS_OFFSET, tempTable, 0, 4);
                    var status = (AMT_STATUS) BitConverter.ToInt16(tempTable, 0);
                    StoreCmdResp(amtResponse, reqID, resID, cmdName, infoType, status.ToString());
                }
            }
            catch (Exception e)
            {
                StoreCmdResp(ExceptionHandlingResp, reqID, resID, cmdName, infoType, "Exception: " + e.Message);
            }
        }

        private static void SubmitAmtCmd<T>(FWU_CMD_TYPE cmdType,  string cmdName) where T : struct
        {            
            try
            {
                byte[] amtResponse = DetectionEngine.AmtCmdRsp.PerformCommand<T>(cmdType, cmdName, ByteArrayReturn);
                if (amtResponse != null)
                {
                    var tempTable = new byte[4];
                    // Same decoding as the other overloads, but starting at offset 4.
                    Buffer.BlockCopy(amtResponse, FWU_RESPONSE_STATUS_OFFSET, tempTable, 0, 4);
                    var status = (AMT_STATUS) BitConverter.ToInt16(tempTable, 0);
                    StoreCmdResp(amtResponse, cmdType, cmdName, status.ToString());
                }
            }
            catch (Exception e)
            {
                StoreCmdResp(ExceptionHandlingResp, cmdType, cmdName, "Exception: " + e.Message);
            }
        }

        private static void StoreCmdResp(byte[] respBytes, uint reqID, uint resID, string cmdName, string status)
        {
            // The request bytes come from a separate GetCommandBuffer call with the same
            // arguments, not from PerformCommand.
            byte[] reqBytes = DetectionEngine.AmtCmdRsp.GetCommandBuffer(reqID, resID, cmdName);
            AmtDataList.Add(new AMTData(cmdName, new TableData(reqBytes), new TableData(respBytes), status));
        }

        private static void StoreCmdResp(byte[] respBytes, uint reqID, uint resID, string cmdName, byte[] requestId, string status)
        {         
           // The extra argument is passed to GetCommandBuffer so the stored request contains it;
           // the buffer is copied through a list before it is stored.
           List<byte> revisedReqBytes = new List<byte>(DetectionEngine.AmtCmdRsp.GetCommandBuffer(reqID, resID, cmdName, requestId));
            AmtDataList.Add(new AMTData(cmdName, new TableData(revisedReqBytes.ToArray()), new TableData(respBytes), status));
        }

        private static void StoreCmdResp(byte[] respBytes, FWU_CMD_TYPE cmdType, string cmdName, string status)
        {
            byte[] reqBytes = DetectionEngine.AmtCmdRsp.GetCommandBuffer(cmdType, cmdName);
            AmtDataList.Add(new AMTData(cmdName, new TableData(reqBytes), new TableData(respBytes), status));
        }

        private static string GetAmtVersion()
        {
            // Returns the firmware major version as invariant-culture text, which
            // IsCommandSupported parses back into a number.
            return BIOS.Instance.Type131MeFwMajorVersion.ToString(CultureInfo.InvariantCulture);
        }

        private static bool IsCommandSupported(string verRequired, VersionCompareOp versionOp)
        {
            string verCurrent = GetAmtVersion();
            // An operator the switch does not handle leaves the result true, so the command counts
            // as supported.
            bool result = true;
            switch (versionOp)
            {
                case VersionCompareOp.LT:
                    // Both sides are parsed as Int16, so the comparison is numeric: "10" against
                    // "9" compares 10 with 9, not the strings.
                    result = Convert.ToInt16(verCurrent) < Convert.ToInt16(verRequired);
                    break;
                case VersionCompareOp.LT_EQUAL:
                    result = Convert.ToInt16(verCurrent) <= Convert.ToInt16(verRequired);
                    break;
                case VersionCompareOp.GT:
                    result = Convert.ToInt16(verCurrent) > Convert.ToInt16(verRequired);
                    break;
                case VersionCompareOp.GT_EQUAL:
                    result = Convert.ToInt16(verCurrent) >= Convert.ToInt16(verRequired);
                    break;
            }
            return result;
        }
        #endregion private
    }
}
