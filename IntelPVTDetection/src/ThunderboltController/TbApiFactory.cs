/*
 * Keeps one shared Thunderbolt query object until Reset. The first overload called picks TbHw or
 * TbSim, and later calls of either overload return that object and ignore their argument.
 */
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;

namespace Intel.PVT.Detection.ThunderboltController
{
    public class TbApiFactory
    {
        private static ITbApi _tbApi;

        public static void Reset()
        {
            _tbApi = null;
        }

        public static ITbApi MakeTbInfoApi()
        {
            if (_tbApi != null)
                return _tbApi;

            _tbApi = new TbHw();
            return _tbApi;
        }

        public static ITbApi MakeTbInfoApi(TbControllerInfo tbControllerInfo)
        {
            if (_tbApi != null) 
                return _tbApi;

            _tbApi = new TbSim(tbControllerInfo);
            return _tbApi;
        }
    }
}
