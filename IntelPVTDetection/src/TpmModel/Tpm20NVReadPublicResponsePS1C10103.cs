/*
 * Sends the NV_ReadPublic command for the PS 1C10103 index and wraps the reply, reusing every
 * field reader of the PS base class. Make logs the command and reply bytes.
 * MakeInstanceFromValidatedBuffer then checks the reply against the base minimum size and tag
 * before binding it to this index's command buffer.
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
  public class Tpm20NVReadPublicResponsePS1C10103 : Tpm20NVReadPublicResponsePS
  {
    public Tpm20NVReadPublicResponsePS1C10103(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponsePS1C10103() { }

    /// <summary>
    /// The new keyword hides the base Make, so Tpm20NVReadPublicResponsePS.Make still queries the
    /// plain PS index and this one queries 1C10103.
    /// </summary>
    public static new Tpm20NVReadPublicResponsePS1C10103 Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPS_1C10103_Cmd, "PS 1C10103 Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPS_1C10103_Cmd);
      TpmLibUtils.LogByteArray(rsp, "PS 1C10103 Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    private static Tpm20NVReadPublicResponsePS1C10103 MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      // Throws a TestFailureException for a reply shorter than 10 bytes, or for one with the wrong
      // tag unless QuickCheck is set.
      if (ValidateResponseBytes(rsp, TPM2_PS_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "PS 1C10103 Index"))
      {
        return new Tpm20NVReadPublicResponsePS1C10103(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPS_1C10103_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponsePS1C10103();
    }
  }
}
