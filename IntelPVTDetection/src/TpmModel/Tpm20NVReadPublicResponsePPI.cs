/*
 * Queries the TPM for the public area of the PPI non-volatile index and exposes it under
 * PPI-specific names. Make sends the NV_ReadPublic command, logs both byte buffers and validates
 * the reply against a 10-byte minimum and the expected tag. The properties forward to the shared
 * readers in Tpm20NVReadPublicResponse.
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
  public class Tpm20NVReadPublicResponsePPI : Tpm20NVReadPublicResponse
  {
    /// <summary>
    /// These constants are protected so that the PPI 1C10105 subclass validates with the same tag
    /// and minimum size.
    /// </summary>
    protected const int TPM20_TAG_NV_READPUBLIC = 0x8001;
    protected const int TPM2_PPI_INDEX_RESPONSE_MIN_SIZE = 10;

    public Tpm20NVReadPublicResponsePPI(byte[] command, byte[] response) : base(command, response) { }
    public Tpm20NVReadPublicResponsePPI() { }

    public static Tpm20NVReadPublicResponsePPI Make()
    {
      TpmLibUtils.LogByteArray(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPPI_Cmd, "PPI Index command");
      byte[] rsp = DetectionEngine.TpmCmdRsp.GetTpm20CmdRspPair(TddlAccessTpmCmdBuffs.Tpm20Get_NVReadPublicCommandSize, TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPPI_Cmd);
      TpmLibUtils.LogByteArray(rsp, "PPI Index Response");
      return MakeInstanceFromValidatedBuffer(rsp);
    }

    public bool PPIIndexExists
    {
      // True only for a zero return code at offset 6. An unreadable code comes back as 0x100 and
      // reads false.
      get { return ReturnCode(RspBytes)==0; }
    }

    public uint PPIIndexHashAlgorithm
    {
      // These readers use offsets past the 10-byte minimum, so a short reply fails here with a
      // TestFailureException.
      get { return HashAlg; }
    }

    public uint PPIIndexSize
    {
      get { return IndexSize; }
    }

    public ulong PPIIndexAttributes
    {
      get { return IndexAttributes; }
    }

    public bool PPIIndexWriteLock
    {
      get { return IsWriteLock; }
    }

    private static Tpm20NVReadPublicResponsePPI MakeInstanceFromValidatedBuffer(byte[] rsp)
    {
      // Throws rather than returning false for a short reply, or for a wrong tag when QuickCheck
      // is off.
      if (ValidateResponseBytes(rsp, TPM2_PPI_INDEX_RESPONSE_MIN_SIZE, TPM20_TAG_NV_READPUBLIC, "PPI Index"))
      {
        return new Tpm20NVReadPublicResponsePPI(TddlAccessTpmCmdBuffs.TPM2_NV_ReadPublicPPI_Cmd, rsp);
      }
      return new Tpm20NVReadPublicResponsePPI();
    }
  }
}
