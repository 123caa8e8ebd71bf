/*
 * Reports mobile broadband adapters as test results. Presence and count come from the length of
 * the adapter list. DeviceId, Manufacturer, Model and ConnectionType come from the first adapter
 * in that list. Every property asks BroadbandApi again, so nothing is cached between reads, and
 * the per-adapter properties fail with a TestFailureException when no adapter is found.
 */
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
  internal class Broadband
  {
    /// <summary>
    /// Lock for the double-checked creation in Instance.
    /// </summary>
    private static readonly object syncRoot = new object();
    private static Broadband _instance;

    private Broadband()
    {
    }

    public static Broadband Instance
    {
      get
      {
        //using double-checked locking to ensure thread-safe lazy initialization
        if (_instance == null)
        {
          lock (syncRoot)
          {
            if (_instance == null)
            {
              _instance = new Broadband();
            }
          }
        }
        return (_instance);
      }
    }

    [Pvt("/Broadband/IsPresent", "Determines whether at least 1 WirelessBroadband is present on the device")]
    public bool BroadbandAdapterPresent
    {
      get
      {
        // An empty list gives false rather than an error, unlike the per-adapter properties below.
        return DetectionEngine.BroadbandApi.GetBroadbandInfo().Count > 0;
      }
    }

    [Pvt("/Broadband/Count", "Determines the number of broadband adapters identified on the platform")]
    public ulong BroadbandAdapterCount
    {
      get
      {
        // The list count is cast to ulong to match the test result type.
        return (ulong) DetectionEngine.BroadbandApi.GetBroadbandInfo().Count;
      }
    }

    /// <summary>
    /// Fetches the list again on every call instead of reusing an earlier one. Only index 0 is
    /// returned, so with several adapters the others are not reported by these properties.
    /// </summary>
    private static BroadbandAdapter GetFirstAdapter()
    {
      var list = DetectionEngine.BroadbandApi.GetBroadbandInfo();
      if (list.Count == 0)
      {
        throw new TestFailureException("No Broadband adapter detected");
      } 
      return list[0];
    }

    [Pvt("/BroadBand/DeviceId", "Provides the deviceId of the adapter")]
    public string BroadbandAdapterDeviceId
    {
      get
      {
        // Each of these four properties makes its own GetFirstAdapter call, and therefore its own
        // adapter query.
        return GetFirstAdapter().DeviceId;
      }
    }

    [Pvt("/BroadBand/Manufacturer", "Provides the manufacturer of the adapter")]
    public string BroadbandAdapterdManufacturer
    {
      get
      {
        return GetFirstAdapter().Manufacturer;
      }
    }

    [Pvt("/BroadBand/Model", "Provides the Model of the adapter")]
    public string BroadbandAdapterModel
    {
      get
      {
        return GetFirstAdapter().Model;
      }
    }


    [Pvt("/BroadBand/ConnectionType", "Provides the ConnectionType of the adapter")]
    public string BroadbandAdapterConnectionType
    {
      get
      {
        return GetFirstAdapter().ConnectionType;
      }
    }
  }
}
