/*
 * Reads two battery slots through DetectionEngine.BatteryInfoApi, calling GetBatteryOneData or
 * GetBatteryTwoData afresh on every property read without caching. Each getter runs inside a
 * Tracer named after the property. The capacity getters convert the raw value to decimal, and the
 * name getters return the raw string. Both kinds catch any exception and return 0 or an empty
 * string. Exists is the one getter that lets exceptions reach the caller.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class Battery
    {
        private static readonly object SyncRoot = new object();
        private static Battery _instance;

        /// <summary>
        /// The constructor holds no state and only opens and closes a Tracer, so creating the
        /// single instance leaves a trace entry.
        /// </summary>
        private Battery()
        {
            using (new Tracer("Battery"))
            {
            }
        }

        public static Battery Instance
        {
            get
            {
                // Same double null test as the other singletons: the lock is taken only while no
                // instance exists yet.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Battery();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the battery information from WMI
        /// </summary>
        [PvtAttribute("/Battery/Exists", "Gets the battery information from WMI")]
        public bool Exists
        {
            get
            {
                using (new Tracer("Battery"))
                {
                    // The text is lower-cased before comparing, so "True" and "TRUE" both count,
                    // and any other text counts as absent. A null Exists value or a failing call
                    // is not caught here.
                    var e1 = DetectionEngine.BatteryInfoApi.GetBatteryOneData().Exists.ToLower().Equals("true");
                    // Both slots are read before the ||, so battery two is always queried even
                    // when battery one is present.
                    var e2 = DetectionEngine.BatteryInfoApi.GetBatteryTwoData().Exists.ToLower().Equals("true");

                    // True when at least one slot reports a battery.
                    return e1 || e2;
                }
            }
        }

        /// <summary>
        /// Gets the battery 1 design capacity from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery1DesignCapacity", "Gets the battery 1 design capacity from WMI")]
        public decimal BatteryOneCapacity
        {
            get
            {
                using (new Tracer("BatteryOneCapacity"))
                {
                    try
                    {
                        // Convert.ToDecimal turns, for example, "4400" into 4400m, and gives 0 for
                        // a null value. Text that is not a number throws and falls through to the
                        // catch.
                        return Convert.ToDecimal(DetectionEngine.BatteryInfoApi.GetBatteryOneData().BatteryInfoData);
                    }
                    catch (Exception)
                    {
                        // new Decimal() is 0, so a failed read looks the same as a real capacity
                        // of zero.
                        return new Decimal();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the battery 1 full charge capacity from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery1FullChargeCapacity", "Gets the battery 1 full charge capacity from WMI")]
        public decimal BatteryOneFullChargeCapacity
        {
            get
            {
                using (new Tracer("BatteryOneFullChargeCapacity"))
                {
                    try
                    {
                        // Same conversion and fallback as the design capacity, but it reads
                        // BatteryFullChargeCapacity from slot one.
                        return Convert.ToDecimal(DetectionEngine.BatteryInfoApi.GetBatteryOneData().BatteryFullChargeCapacity);
                    }
                    catch (Exception)
                    {
                        return new Decimal();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the battery 2 design capacity from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery2DesignCapacity", "Gets the battery 2 design capacity from WMI")]
        public decimal BatteryTwoCapacity
        {
            get
            {
                using (new Tracer("BatteryTwoCapacity"))
                {
                    try
                    {
                        // Slot two counterpart of BatteryOneCapacity. A missing second battery or
                        // an error yields 0.
                        return Convert.ToDecimal(DetectionEngine.BatteryInfoApi.GetBatteryTwoData().BatteryInfoData);
                    }
                    catch (Exception)
                    {
                        return new Decimal();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the battery 2 full charge capacity from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery2FullChargeCapacity", "Gets the battery 2 full charge capacity from WMI")]
        public decimal BatteryTwoFullChargeCapacity
        {
            get
            {
                using (new Tracer("BatteryTwoFullChargeCapacity"))
                {
                    try
                    {
                        // Slot two full charge capacity, with the same 0 fallback on any
                        // exception.
                        return Convert.ToDecimal(DetectionEngine.BatteryInfoApi.GetBatteryTwoData().BatteryFullChargeCapacity);
                    }
                    catch (Exception)
                    {
                        return new Decimal();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the battery 1 manufacturer name from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery1ManufacturerName", "Gets the battery 1 manufacturer name from WMI")]
        public string BatteryOneManufacturerName
        {
            get
            {
                using (new Tracer("BatteryOneManufacturerName"))
                {
                    try
                    {
                        // A null name from the engine is returned as is. Only an exception becomes
                        // string.Empty.
                        return DetectionEngine.BatteryInfoApi.GetBatteryOneData().BatteryManufacturerName;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }



        /// <summary>
        /// Gets the battery 1 device name from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery1DeviceName", "Gets the battery 1 device name from WMI")]
        public string BatteryOneDeviceName
        {
            get
            {
                using (new Tracer("BatteryOneDeviceName"))
                {
                    try
                    {
                        // Returns slot one's device name unchanged, with string.Empty on any
                        // exception.
                        return DetectionEngine.BatteryInfoApi.GetBatteryOneData().BatteryDeviceName;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the battery 2 manufacturer name from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery2ManufacturerName", "Gets the battery 2 manufacturer name from WMI")]
        public string BatteryTwoManufacturerName
        {
            get
            {
                using (new Tracer("BatteryTwoManufacturerName"))
                {
                    try
                    {
                        // Slot two manufacturer name, with the same empty-string fallback on any
                        // exception.
                        return DetectionEngine.BatteryInfoApi.GetBatteryTwoData().BatteryManufacturerName;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }



        /// <summary>
        /// Gets the battery 2 device name from WMI
        /// </summary>
        [PvtAttribute("/Battery/Battery2DeviceName", "Gets the battery 2 device name from WMI")]
        public string BatteryTwoDeviceName
        {
            get
            {
                using (new Tracer("BatteryTwoDeviceName"))
                {
                    try
                    {
                        // Slot two device name. Because errors become an empty string, callers
                        // cannot tell a failed read from a blank name.
                        return DetectionEngine.BatteryInfoApi.GetBatteryTwoData().BatteryDeviceName;
                    }
                    catch (Exception)
                    {
                        return string.Empty;
                    }
                }
            }
        }
    }
}
