namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// The TPM 1.2 as the TPM checks see it: version, flags and NV indices, each read from the
    /// TPM on first use (implemented by TpmInfo)
    /// </summary>
    public interface ITpmInfo
    {
        ITpmNvIndex GetAuxIndex(uint index);

        ITpmNvIndex GetSgxIndex(uint index);

        ITxtLcpPolicy LcpPolicy { get; }

        ITpmStClearFlags StClearFlags { get; }

        ITpmPermanentFlags PermanentFlags { get; }

        ITpmVersionInfo Version { get; }
    }
}
