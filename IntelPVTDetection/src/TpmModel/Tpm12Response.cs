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
    /// <summary>
    /// Revisions of the TPM 1.2 main specification (Level 2 Revision 62, 85, 94, 103, 116) that a
    /// TPM_CAP_VERSION_INFO's specLevel and errataRev identify; the layout of some structures
    /// depends on them.
    /// </summary>
    public const int TpmRev62 = 62;
    public const int TpmRev85 = 85;
    public const int TpmRev94 = 94;
    public const int TpmRev103 = 103;
    public const int TpmRev116 = 116;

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
