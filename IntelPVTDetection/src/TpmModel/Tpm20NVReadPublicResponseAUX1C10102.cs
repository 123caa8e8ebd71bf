/*
 * Sends the NV_ReadPublic command for the AUX 1C10102 index and wraps the reply, reusing all AUX
 * field readers. Make logs the command and reply bytes. The reply is checked against the AUX
 * minimum size and tag before it is bound to this index's command buffer.
 */
using System;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using TpmLib;
using TpmLib.TddlAccess;
using TpmLib.TpmObjModel;
using Logger = Intel.PVT.Common.Logger;

namespace Intel.PVT.Detection.TpmModel
{
  public class Tpm20NVReadPublicResponseAUX1C10102 : Tpm20NVReadPublicResponseAUX
  {
    public Tpm20NVReadPublicResponseAUX1C10102(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponseAUX1C10102() { }

    /// <summary>
    /// The new keyword hides the base Make, so Tpm20NVReadPublicResponseAUX.Make still queries the
    /// plain AUX index.
    /// </summary>
    public static new Tpm20NVReadPublicResponseAUX1C10102 Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicAUX_1C10102_Cmd, "AUX 1C10102 Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicAUX_1C10102_Cmd);
      TpmLibUtils.LogByteArray(rsp, "AUX 1C10102 Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    private static Tpm20NVReadPublicResponseAUX1C10102 MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      // Throws a TestFailureException for a reply shorter than 10 bytes, or for a tag mismatch
      // when QuickCheck is off.
      if (ValidateResponseBytes(rsp, TPM2_AUX_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "AUX 1C10102 Index"))
      {
        return new Tpm20NVReadPublicResponseAUX1C10102(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicAUX_1C10102_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponseAUX1C10102();
    }
  }
}
