/*
 * Queries the TPM for the public area of the SGX non-volatile index and exposes it under
 * SGX-specific names. Make sends the NV_ReadPublic command, logs the command and reply bytes, and
 * validates the reply against a 10-byte minimum and the expected tag. The properties forward to
 * the shared readers in Tpm20NVReadPublicResponse.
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
  public class Tpm20NVReadPublicResponseSGX : Tpm20NVReadPublicResponse
  {
    /// <summary>
    /// These constants are protected so that subclasses can validate with the same tag and minimum
    /// size.
    /// </summary>
    protected const int TPM20_TAG_NV_READPUBLIC = 0x8001;
    protected const int TPM2_SGX_INDEX_RESPONSE_MIN_SIZE = 10;

    public Tpm20NVReadPublicResponseSGX(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponseSGX() { }

    public static Tpm20NVReadPublicResponseSGX Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicSGX_Cmd, "SGX Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicSGX_Cmd);
      TpmLibUtils.LogByteArray(rsp, "SGX Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    public bool SGXIndexExists
    {
      // True only for a zero return code at offset 6. An unreadable code comes back as 0x100 and
      // reads false.
      get { return ReturnCode(RspBytes)==0; }
    }

    public uint SGXIndexHashAlgorithm
    {
      // These readers use offsets past the 10-byte minimum, so a short reply fails here with a
      // TestFailureException rather than at construction.
      get { return HashAlg; }
    }

    public uint SGXIndexSize
    {
      get { return IndexSize; }
    }

    public ulong SGXIndexAttributes
    {
      get { return IndexAttributes; }
    }

    public bool SGXIndexWriteLock
    {
      get { return IsWriteLock; }
    }

    private static Tpm20NVReadPublicResponseSGX MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      // Throws rather than returning false for a short reply, or for a wrong tag when QuickCheck
      // is off.
      if (ValidateResponseBytes(rsp, TPM2_SGX_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "SGX Index"))
      {
        return new Tpm20NVReadPublicResponseSGX(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicSGX_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponseSGX();
    }
  }
}
