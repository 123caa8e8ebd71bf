/*
 * Hands out one shared Sensors object, built on the first read of Instance with double-checked
 * locking so that threads racing on first use all get the same object.
 */
using System;

namespace Intel.PVT.Detection
{
    class Sensors
    {
        private static object syncRoot = new Object();

        private static Sensors _instance = null;

        private const string ThisModule = "Sensors";

        private Sensors()
        {
        }

        /// <summary>
        /// Singleton access for sensors
        /// </summary>
        public static Sensors Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (_instance == null)
                        {
                            _instance = new Sensors();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
