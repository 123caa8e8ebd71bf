/*
 * Queries the TPM for the public area of the PS non-volatile index and exposes it under
 * PS-specific names. Make sends the NV_ReadPublic command, logs both byte buffers and validates
 * the reply. The properties then forward to the shared readers in Tpm20NVReadPublicResponse, which
 * hold all the field offsets.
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
  public class Tpm20NVReadPublicResponsePS : Tpm20NVReadPublicResponse
  {
    /// <summary>
    /// These constants are protected so that the 1C10103 subclass validates with the same tag and
    /// minimum size.
    /// </summary>
    protected const int TPM20_TAG_NV_READPUBLIC = 0x8001;
    /// <summary>
    /// Ten bytes covers the header: a two-byte tag, a four-byte size at offset 2 and a four-byte
    /// return code at offset 6.
    /// </summary>
    protected const int TPM2_PS_INDEX_RESPONSE_MIN_SIZE = 10;

    public Tpm20NVReadPublicResponsePS(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponsePS() { }

    public static Tpm20NVReadPublicResponsePS Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPS_Cmd, "PS Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPS_Cmd);
      TpmLibUtils.LogByteArray(rsp, "PS Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    public bool PSIndexExists
    {
      // True only when the return code at offset 6 is zero. If that value cannot be read,
      // ReturnCode gives 0x100, so this reads false.
      get { return ReturnCode(RspBytes)==0; }
    }

    public uint PSIndexHashAlgorithm
    {
      // HashAlg and the readers below use offsets past byte 10, so a reply that passed the size
      // check but is still too short fails with a TestFailureException from the base reader.
      get { return HashAlg; }
    }

    public uint PSIndexSize
    {
      get { return IndexSize; }
    }

    public ulong PSIndexAttributes
    {
      get { return IndexAttributes; }
    }

    public bool PSIndexWriteLock
    {
      get { return IsWriteLock; }
    }

    private static Tpm20NVReadPublicResponsePS MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      if (ValidateResponseBytes(rsp, TPM2_PS_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "PS Index"))
      {
        return new Tpm20NVReadPublicResponsePS(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPS_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponsePS();
    }
  }
}
