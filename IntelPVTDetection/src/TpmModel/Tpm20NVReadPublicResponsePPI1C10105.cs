/*
 * Sends the NV_ReadPublic command for the PPI 1C10105 index and wraps the reply, reusing all PPI
 * field readers. Make logs the command and reply bytes. The reply is then checked against the PPI
 * minimum size and tag before it is bound to this index's own command buffer.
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
  public class Tpm20NVReadPublicResponsePPI1C10105 : Tpm20NVReadPublicResponsePPI
  {
    public Tpm20NVReadPublicResponsePPI1C10105(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponsePPI1C10105() { }

    /// <summary>
    /// The new keyword hides the base Make, so Tpm20NVReadPublicResponsePPI.Make still queries the
    /// plain PPI index.
    /// </summary>
    public static new Tpm20NVReadPublicResponsePPI1C10105 Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPPI_1C10105_Cmd, "PPI 1C10105 Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPPI_1C10105_Cmd);
      TpmLibUtils.LogByteArray(rsp, "PPI 1C10105 Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    private static Tpm20NVReadPublicResponsePPI1C10105 MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      // Throws a TestFailureException for a reply shorter than 10 bytes, or for a tag mismatch
      // when QuickCheck is off.
      if (ValidateResponseBytes(rsp, TPM2_PPI_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "PPI 1C10105 Index"))
      {
        return new Tpm20NVReadPublicResponsePPI1C10105(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPPI_1C10105_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponsePPI1C10105();
    }
  }
}
