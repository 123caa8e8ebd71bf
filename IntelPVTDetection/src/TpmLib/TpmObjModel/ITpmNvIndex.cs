namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// A TPM 1.2 NV index: its public data and its size, as reported and as found by reading
    /// (implemented by TpmNvIndex)
    /// </summary>
    public interface ITpmNvIndex
    {
        ITpmNvPublicData PublicData { get; }

        uint Index { get; }

        uint IndexSizeRead { get; }

        uint IndexSizeCalc { get; }

        bool IsIndexLocked(bool permFlagsNvLocked, bool stClearFlagsGlobalLock);
    }
}
