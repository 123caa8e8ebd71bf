namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// TPM_NV_DATA_PUBLIC of an NV index (implemented by TpmNvPublicData)
    /// </summary>
    public interface ITpmNvPublicData
    {
        TPM_STRUCTURE_TAG PayloadTag { get; }

        bool IsValid { get; }

        bool ReadStClear { get; }

        bool WriteStClear { get; }

        bool WriteDefine { get; }

        uint DataSize { get; }

        ITpmNvPublicAttributes Permissions { get; }
    }
}
