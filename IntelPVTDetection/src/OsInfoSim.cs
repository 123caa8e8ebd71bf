/*
 * Serves OS details from a recorded OsInfo and falls back field by field to a live OsHW reader
 * wherever the recorded value is null, so a partial dump still gives a full answer.
 */
using Intel.PVT.Detection.Platform.PlatformLib;
using Intel.PVT.Detection.Platform.PlatformLib.OsData;


namespace Intel.PVT.Detection
{
    public class OsInfoSim : IOsApi
    {
        public readonly OsHW _osHW = new OsHW();
        public readonly OsInfo _osInfo;

        public OsInfoSim(OsInfo osInfo)
        {
            _osInfo = osInfo;
        }

        public string GetOsName()
        {
            return _osInfo.OSName != null ? _osInfo.OSName : _osHW.GetOsName();
        }

        public string GetOsLanguage()
        {
            return _osInfo.OSLanguage != null ? _osInfo.OSLanguage : _osHW.GetOsLanguage();
        }

        public string GetOsBitSize()
        {
            return _osInfo.OSBitSize != null ? _osInfo.OSBitSize : _osHW.GetOsBitSize();
        }

        public string GetComputerName()
        {
            // The computer name is always read live; the recorded OsInfo is never consulted for
            // it.
            return _osHW.GetComputerName();
        }
    }
}
