/*
 * Keeps one shared WiGig query object. The first overload called after Reset picks hardware or
 * simulated input, and every later call returns that object regardless of its argument.
 */
using Intel.PVT.Detection.Platform.PlatformLib.WigigData;

namespace Intel.PVT.Detection.WigigAdapterData
{
    internal class WigigApiFactory
    {
        private static IWigig _WigigApi;
        public static void Reset()
        {
            _WigigApi = null;
        }

        public static IWigig MakeWigigInfoApi()
        {
            if (_WigigApi != null) 
                return _WigigApi;

            _WigigApi = new WigigInfoHW();

            return _WigigApi;
        }

        public static IWigig MakeWigigInfoApi(WigigAdapter adapter)
        {
            if (_WigigApi != null) 
                return _WigigApi;

            _WigigApi = new WigigInfoSim(adapter);

            return _WigigApi;
        }
    }
}
