/*
 * Base wrapper for TPM 2.0 replies that reads header fields from RspBytes. It reads the two-byte
 * tag at offset 0, the size at offset 2 and the return code at offset 6, and byte-swaps the
 * four-byte value at offset 10 before use. The NV_ReadPublic subclasses call ValidateResponseBytes
 * before building an instance. ReturnCode is the static reader behind their Exists properties.
 */
using System;

using TpmLib;
using TpmLib.TpmObjModel;
using TpmLib.TddlAccess;

using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.TpmModel
{
  public class Tpm20Response : TpmResponse
  {
    public Tpm20Response() { }

    public Tpm20Response(byte[] cmd, byte[] rsp) : base(cmd, rsp)
    {
    }

    public Tpm20Response(TpmResponse rsp) : base(rsp)
    {
    }

    public ushort Tag
    {
      get { return TpmLibUtils.ConvertDataUshort(RspBytes, 0); }
    }

    public uint ParamSize
    {
      get { return TpmLibUtils.ConvertDataUint(RspBytes, 2); }
    }

    public string ReturnCodeString
    {
      get { return "Dummy"; }
    }

    public string OrdinalString
    {
      get { return "Dummy"; }
    }

    public bool OrdinalString_set = false;

    public void set_ordinal_string(byte[] commandBytes)
    {
      OrdinalString_set = true;
    }

    /// <summary>
    /// Reverses byte order: each masked byte is shifted to its mirrored position and the four parts
    /// are added, which equals OR-ing them because they never overlap. For example, 0x11223344
    /// becomes 0x44332211.
    /// </summary>
    private static uint SwapEndianness(uint source)
    {
      var val = (uint)((source & 0x000000ff) << 24) +
                ((source & 0x0000ff00) << 8) +
                ((source & 0x00ff0000) >> 8) +
                ((source & 0xff000000) >> 24);
      return val;
    }

    public uint Ordinal
    {
      // The value at offset 10 is swapped, so the result has the reverse byte order of what
      // ConvertDataUint returns.
      get { return SwapEndianness(TpmLibUtils.ConvertDataUint(RspBytes, 10)); }
    }

    public string OrdinalCommandString
    {
      get { return construct_command_string(RspBytes); }
    }

    public string FullOrdinalString
    {
      get { return construct_ordinal_string(RspBytes); }
    }

    /// <summary>
    /// If the read fails, for example because the buffer is shorter than 10 bytes, the error is
    /// logged and 0x100 is returned. Callers that test for zero therefore treat it as a failure.
    /// </summary>
    public static uint ReturnCode(byte[] rspBytes)
    {
      try
      {
        var returnCode = TpmLibUtils.ConvertDataUint(rspBytes, 6);
        return returnCode;
      }
      catch (Exception e)
      {
        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(e.Message, "Tpm20Response", 4);
        return 0x100;
      }
    }

    /// <summary>
    /// The size the reply declares at offset 2; a null reply is logged and gives 0.
    /// </summary>
    public static uint GetResponseSize(byte[] rspBytes)
    {
      if (rspBytes == null)
      {
        Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(
          "TPM 2.0: Attempt to determine ResponseSize from null value", "Tpm20Response", 4);
        return 0;
      }
      return TpmLibUtils.ConvertDataUint(rspBytes, 2);
    }

    protected static string construct_ordinal_string(byte[] rspBytes)
    {
      string ret = null;
      try
      {
        var swapped = SwapEndianness(TpmLibUtils.ConvertDataUint(rspBytes, 10));
        var Cmd = "Dummy";
        ret = Cmd.ToString();
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        ret = "Log me";
      }
      return ret;
    }

    /// <summary>
    /// Returns 0 when the read at offset 10 fails, after writing the message to the console.
    /// </summary>
    protected static uint construct_ordinal(byte[] rspBytes)
    {
      uint ret = 0;
      try
      {
        var swapped = SwapEndianness(TpmLibUtils.ConvertDataUint(rspBytes, 10));
        ret = swapped;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
      }
      return ret;
    }

    public static string construct_ordinal_string(TpmResponse resp)
    {
      return "Dummy";
    }

    protected static string construct_command_string(byte[] rspBytes)
    {
      string ret = null;
      return ret;
    }

    protected string ReHashRspString = null;
    protected bool ReHashRspData = false;
    private const string responseProblemMessage = "Response bytes are unexpected";
    
    /// <summary>
    /// Either returns true or throws a TestFailureException. The size test always runs, and the tag
    /// test only when Tpm20Controller.QuickCheck is false. For example, an 8-byte reply always
    /// fails, while a 10-byte reply with the wrong tag passes under QuickCheck and fails otherwise.
    /// A null buffer throws from the Length read rather than a TestFailureException.
    /// </summary>
    public static bool ValidateResponseBytes(byte[] rspBytes, int minimumSize, int expectedCommandTag, string context)
    {
      // A null or empty context is replaced with a default label so every failure message keeps a
      // prefix.
      context = (string.IsNullOrEmpty(context)?"TPM cpmmand response":context);
      // size check first
      if (rspBytes.Length < minimumSize)
      {
        throw new TestFailureException(context + ": " + responseProblemMessage);
      }
      // the remaining checks are only done if the QuickCheck is false
      if (!Tpm20Controller.QuickCheck)
      {
        // The first two bytes are read as the reply tag and compared with the expected tag.
        int responseTag = (int)TpmLibUtils.ConvertDataUshort(rspBytes, 0);
        if (responseTag != expectedCommandTag)
        {
          throw new TestFailureException(context + ": " + responseProblemMessage);
        }
      }
      return true;
    }

  }
}
