/*
 * Replays a recorded list of Plug and Play devices for USB checks.
 */
using System.Collections.Generic;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection.USB
{
    public class PnPInfoSim : IPnPApi
    {
        private List<PnPInfo> _pnpList = new List<PnPInfo>();

        public PnPInfoSim(List<PnPInfo> pnpList)
        {
            _pnpList = pnpList;
        }

        public List<PnPInfo> GetPnPInfoList()
        {
            // A null list is replaced by an empty one, which is then kept.
            return _pnpList ?? (_pnpList = new List<PnPInfo>());
        }

        public bool IsPnpDevicePresent(string deviceName)
        {
            foreach (var pnp in GetPnPInfoList())
            {
                // Presence is a case-sensitive substring test on DeviceId, so "ABC" matches a
                // device ID of "USB\ABC&123". The first hit returns true.
                if (pnp.DeviceId.Contains(deviceName)) return true;
            }
            return false;
        }

    }
}
