/*
 * Caches one TPM 2.0 query result per property: the version and the NV_ReadPublic replies for the
 * AUX, PS, SGX and PPI indices and their 1C1010x variants. Each property calls its type's Make on
 * first read, which sends the command to the TPM, and stores the result so later reads do not
 * reach the device again. If Make throws, no assignment happens and the field stays null, so the
 * next read retries. Flush drops the singleton so the next Instance read starts with an empty
 * cache.
 */
using System;
using Intel.PVT.Common.Exceptions;
using TpmLib.TddlAccess;

namespace Intel.PVT.Detection.TpmModel
{
  public class Tpm20Info
  {
    /// <summary>
    /// Created on first read of Instance without locking, and cleared by Flush.
    /// </summary>
    private static Tpm20Info _instance;
    private Tpm20VersionInfo _tpm20Version;
    private Tpm20NVReadPublicResponseAUX _tpm20NVReadResponseAUX;
    private Tpm20NVReadPublicResponsePS _tpm20NVReadResponsePS;
    private Tpm20NVReadPublicResponseSGX _tpm20NVReadResponseSGX;
    private Tpm20NVReadPublicResponsePPI _tpm20NVReadResponsePPI;
    private Tpm20NVReadPublicResponseAUX1C10102 _tpm20NVReadResponseAUX1C10102;
    private Tpm20NVReadPublicResponsePS1C10103 _tpm20NVReadResponsePS1C10103;
    private Tpm20NVReadPublicResponseSGX1C10104 _tpm20NVReadResponseSGX1C10104;
    private Tpm20NVReadPublicResponsePPI1C10105 _tpm20NVReadResponsePPI1C10105;

    private Tpm20Info() { }

    public static Tpm20Info Instance
    {
      get { return _instance ?? (_instance = new Tpm20Info()); }
    }

    /// <summary>
    /// Only the static reference is replaced; a caller still holding the old instance keeps its
    /// cached replies.
    /// </summary>
    public static void Flush()
    {
      _instance = null;
    }

    public Tpm20VersionInfo Version
    {
      // Every property here follows one pattern: the ?? returns the stored object, or else Make
      // runs and its result is stored and returned.
      get { return _tpm20Version ?? (_tpm20Version = Tpm20VersionInfo.Make()); }
    }

    public Tpm20NVReadPublicResponseAUX TPM20NVReadResponseAUX
    {
      get { return _tpm20NVReadResponseAUX ?? (_tpm20NVReadResponseAUX = Tpm20NVReadPublicResponseAUX.Make()); }
    }

    public Tpm20NVReadPublicResponsePS TPM20NVReadResponsePS
    {
      get { return _tpm20NVReadResponsePS ?? (_tpm20NVReadResponsePS = Tpm20NVReadPublicResponsePS.Make()); }
    }

    public Tpm20NVReadPublicResponseSGX TPM20NVReadResponseSGX
    {
      get { return _tpm20NVReadResponseSGX ?? (_tpm20NVReadResponseSGX = Tpm20NVReadPublicResponseSGX.Make()); }
    }

    public Tpm20NVReadPublicResponsePPI TPM20NVReadResponsePPI
    {
      get { return _tpm20NVReadResponsePPI ?? (_tpm20NVReadResponsePPI = Tpm20NVReadPublicResponsePPI.Make()); }
    }

    public Tpm20NVReadPublicResponseAUX1C10102 TPM20NVReadResponseAUX1C10102
    {
      // The 1C10102 to 1C10105 properties cache separately from their base-index counterparts,
      // because each subclass Make sends its own command buffer.
      get { return _tpm20NVReadResponseAUX1C10102 ?? (_tpm20NVReadResponseAUX1C10102 = Tpm20NVReadPublicResponseAUX1C10102.Make()); }
    }

    public Tpm20NVReadPublicResponsePS1C10103 TPM20NVReadResponsePS1C10103
    {
      get { return _tpm20NVReadResponsePS1C10103 ?? (_tpm20NVReadResponsePS1C10103 = Tpm20NVReadPublicResponsePS1C10103.Make()); }
    }

    public Tpm20NVReadPublicResponseSGX1C10104 TPM20NVReadResponseSGX1C10104
    {
      get { return _tpm20NVReadResponseSGX1C10104 ?? (_tpm20NVReadResponseSGX1C10104 = Tpm20NVReadPublicResponseSGX1C10104.Make()); }
    }

    public Tpm20NVReadPublicResponsePPI1C10105 TPM20NVReadResponsePPI1C10105
    {
      get { return _tpm20NVReadResponsePPI1C10105 ?? (_tpm20NVReadResponsePPI1C10105 = Tpm20NVReadPublicResponsePPI1C10105.Make()); }
    }
  }
}
