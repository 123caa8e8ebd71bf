/*
 * Provides the shared readers for a TPM 2.0 NV_ReadPublic reply that all index wrappers use. Hash
 * algorithm, attributes, write-lock bit and data size are each read from RspBytes at fixed or
 * derived offsets. Each reader turns any read failure, such as a buffer too short for its offset,
 * into a TestFailureException naming the field, because the 10-byte minimum checked at
 * construction does not reach these offsets.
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

  public class Tpm20NVReadPublicResponse : Tpm20Response
  {
    // values in the response itself
    private const ulong TPM2_INDEX_RESPONSE_WRITELOCK_MASK = 0x0800;
    /// <summary>
    /// Offsets into the reply: the two-byte algorithm at 16, the four-byte attributes at 18, and
    /// the auth-policy length at 22. Since 18 + 4 = 22, these fields are contiguous.
    /// </summary>
    private const int TPM2_INDEX_RESPONSE_ALGORITHM_OFFSET = 16;
    private const int TPM2_INDEX_RESPONSE_ATTRIBUTE_OFFSET = 18;
    private const int TPM2_INDEX_RESPONSE_AUTH_POLICY_SIZE_OFFSET = 22;
    /// <summary>
    /// This is the first byte after the two-byte auth-policy length field at offset 22.
    /// </summary>
    private const int AUTH_POLICY_SIZE_OFFSET = 24;

    public Tpm20NVReadPublicResponse() { }

    public Tpm20NVReadPublicResponse(byte[] cmd, byte[] rsp) : base(cmd, rsp)
    {
    }

    public Tpm20NVReadPublicResponse(Tpm20Response rsp) : base(rsp)
    {
    }

    protected uint HashAlg
    {
      get
      {
        // should have been validated prior to construction of object wrapper
        try
        {
          // The two-byte value is widened to uint.
          return TpmLibUtils.ConvertDataUshort(RspBytes, TPM2_INDEX_RESPONSE_ALGORITHM_OFFSET);
        }
        catch (Exception)
        {
          throw new TestFailureException("TPM2.0: Unable to get Hash Algorithm.");
        }
      }
    }

    protected uint IndexSize
    {
      // should have been validated prior to construction of object wrapper
      get
      {
        try
        {
          // the Auth Policy size provides the offset of the size field
          ushort authPolicySize = TpmLibUtils.ConvertDataUshort(RspBytes, TPM2_INDEX_RESPONSE_AUTH_POLICY_SIZE_OFFSET);
          // The size field follows the auth-policy digest, so its offset is the digest length plus
          // 24. For example, a 32-byte policy puts it at 56, and an empty policy puts it at 24.
          return TpmLibUtils.ConvertDataUshort(RspBytes, authPolicySize + (uint)AUTH_POLICY_SIZE_OFFSET);
        }
        catch (Exception)
        {
          throw new TestFailureException("TPM2.0: Unable to fetch the index size.");
        }
      }
    }

    protected ulong IndexAttributes
    {
      // should have been validated prior to construction of object wrapper
      get
      {
        try
        {
          // Reads four bytes at offset 18 and widens them to ulong.
          return TpmLibUtils.ConvertDataUint(RspBytes, TPM2_INDEX_RESPONSE_ATTRIBUTE_OFFSET);
        }
        catch (Exception)
        {
          throw new TestFailureException("TPM2.0: Unable to fetch the attributes.");
        }
      }
    }

    protected bool IsWriteLock
    {
      // should have been validated prior to construction of object wrapper
      get
      {
        try
        {
          // Masks the attributes at offset 18. For example, 0x00000802 gives true, and 0x00000002
          // gives false.
          return (TpmLibUtils.ConvertDataUint(RspBytes, TPM2_INDEX_RESPONSE_ATTRIBUTE_OFFSET) & TPM2_INDEX_RESPONSE_WRITELOCK_MASK) == TPM2_INDEX_RESPONSE_WRITELOCK_MASK;
        }
        catch (Exception)
        {
          throw new TestFailureException("TPM2.0: Unable to get write lock bit.");
        }
      }
    }
  }
}
