/*
 * Returns network adapters from the simulation input. When the input list is empty, it falls back
 * to a hardware query through NicInfoHW, so empty input behaves like real hardware.
 */
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    public class NicInfoSim : INic
    {
        public readonly List<NICAdapter> _nicInfo;
        public readonly NicInfoHW _nicInfoHW = new NicInfoHW();

        public NicInfoSim(List<NICAdapter> nicInfo)
        {
            _nicInfo = nicInfo;
        }

        public List<NICAdapter> GetNICAdapters()
        {
            if (_nicInfo.Count != 0)
                return _nicInfo;

            return _nicInfoHW.GetNICAdapters();
        }
    }
}
