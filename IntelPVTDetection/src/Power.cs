/*
 * Reports whether the system supports connected standby and modern standby, as PvtAttribute-tagged
 * properties of a lazily created singleton. Each read passes straight through to
 * DetectionEngine.PowerInfoApi, and nothing is cached.
 */
namespace Intel.PVT.Detection
{
    #region Imports


    #endregion

    /// <summary>
    /// This class will contain methods to share Power related information across the platform.
    /// </summary>
    public class Power
    {
        #region Singleton Implementation

        private static object syncRoot = new object();
        private static Power _instance = null;

        private Power()
        {
        }

        #endregion

        #region Properties
        public static Power Instance
        {
            get
            {
                // Double-checked creation under syncRoot, so concurrent first reads build only one
                // instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Power();
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Public Members
        [PvtAttribute("/Power/ConnectedStandbySupported", "Returns true if system supports the connected standby power mode")]
        public bool IsConnectedStandbySupported
        {
            get
            {
                return DetectionEngine.PowerInfoApi.IsConnectedStandbySupported();
            }
        }

        /// <summary>
        /// The property name and the /Power/ModernStandbySupported path differ, so lookups by path
        /// need that exact string.
        /// </summary>
        [PvtAttribute("/Power/ModernStandbySupported", "Returns true if system supports the Modern Standby mode")]
        public bool IsModernConnectedStandbySupported
        {
            get
            {
                return DetectionEngine.PowerInfoApi.IsModernStandbySupported();
            }

        }

        #endregion

    }
}
