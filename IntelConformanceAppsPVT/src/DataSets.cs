/*
 * The filters of the platform page. FirstSet to FourthSet are the platform types of the brand file
 * in their order there, so (int)set - 1 indexes BrandsDataMgr._pTypes; a brand whose type matches
 * none keeps All.
 */
namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// Which brands the platform page shows
    /// </summary>
    public enum DataSets
    {
        All = 0,
        FirstSet = 1,
        SecondSet = 2,
        ThirdSet = 3,
        FourthSet = 4,
        AutoDetect = 5
    }
}
