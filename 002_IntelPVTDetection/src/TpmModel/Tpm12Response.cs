/*
 * Reads TPM 1.2 reply header fields directly from the response bytes: the size at offset 2, the
 * return code at offset 6 and the ordinal at offset 10, each converted by TpmLibUtils. Nothing is
 * cached, so every access reads RspBytes again.
 */
using TpmLib.TpmObjModel;
using TpmLib.TddlAccess;

using Intel.PVT.Common;
using TpmLib;

namespace Intel.PVT.Detection.TpmModel
{
  public class Tpm12Response : TpmResponse
  {
    public Tpm12Response() { }

    public Tpm12Response(byte[] cmd, byte[] rsp) : base(cmd, rsp)
    {
    }

    public Tpm12Response(TpmResponse rsp) : base(rsp)
    {
    }

    public uint ParamSize
    {
      get { return TpmLibUtils.ConvertDataUint(RspBytes, 2); }
    }

    public uint ReturnCode
    {
      get { return TpmLibUtils.ConvertDataUint(RspBytes, 6); }
    }

    public TpmLib.TPM_COMMAND_CODE Ordinal
    {
      get { return (TpmLib.TPM_COMMAND_CODE)TpmLibUtils.ConvertDataUint(RspBytes, 10); }
    }
  }
}
