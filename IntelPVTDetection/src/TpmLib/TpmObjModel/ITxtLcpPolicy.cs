namespace TpmLib.TpmObjModel
{
    /// <summary>
    /// The TXT launch control policy held in NV index 0x50000001 (implemented by TxtLcpPolicy)
    /// </summary>
    public interface ITxtLcpPolicy : ITpmNvIndex
    {
        int PolicyType { get; }

        int MajorVersion { get; }

        int MinorVersion { get; }
    }
}
