/*
 * Queries the TPM for the public area of the AUX non-volatile index and exposes its existence,
 * hash algorithm, size and attributes. Make sends the NV_ReadPublic command, logs both buffers and
 * validates the reply before wrapping it. Unlike the PS, SGX and PPI wrappers, it exposes no
 * write-lock result.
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
  public class Tpm20NVReadPublicResponseAUX : Tpm20NVReadPublicResponse
  {
    /// <summary>
    /// Protected so that the AUX 1C10102 subclass validates with the same tag and 10-byte minimum.
    /// </summary>
    protected const int TPM20_TAG_NV_READPUBLIC = 0x8001;
    protected const int TPM2_AUX_INDEX_RESPONSE_MIN_SIZE = 10;

    public Tpm20NVReadPublicResponseAUX(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponseAUX() { }

    public static Tpm20NVReadPublicResponseAUX Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicAUX_Cmd, "AUX Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicAUX_Cmd);
      TpmLibUtils.LogByteArray(rsp, "AUX Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    public bool AuxIndexExists
    {
      // True only for a zero return code at offset 6. A reply too short to read it gives 0x100, so
      // this reads false.
      get { return ReturnCode(RspBytes)==0; }
    }

    public uint AuxIndexHashAlgorithm
    {
      // The readers behind these properties throw a TestFailureException if the reply is too short
      // for their offset.
      get { return HashAlg; }
    }

    public uint AuxIndexSize
    {
      get { return IndexSize; }
    }

    public ulong AuxIndexAttributes
    {
      get { return IndexAttributes; }
    }

    private static Tpm20NVReadPublicResponseAUX MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      // Throws for a reply under 10 bytes, or for a wrong tag unless QuickCheck is set.
      if (ValidateResponseBytes(rsp, TPM2_AUX_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "AUX Index"))
      {
        return new Tpm20NVReadPublicResponseAUX(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicAUX_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponseAUX();
    }
  }
}
