/*
 * Reports on microphone array devices through a lazily created singleton. Its PvtAttribute-tagged
 * properties each call DetectionEngine.MicrophoneArrayApi.GetMicrophoneArrays() anew, so nothing
 * is cached in this class. The presence checks filter that list by an exact Ksnodetype string, and
 * the count takes every entry. The descriptive properties read the first device in the list,
 * falling back to a default-constructed device when the list is empty.
 */
using System.Collections.Generic;

namespace Intel.PVT.Detection
{
    class MicrophoneArray
    {
        #region Singleton implementation

        /// <summary>
        /// The private constructor leaves Instance as the only way to get an object; it holds no
        /// state of its own.
        /// </summary>
        private MicrophoneArray() {}

        private static object syncRoot = new object();

        private static MicrophoneArray _instance = null;

        /// <summary>
        /// Singleton method for test reuse
        /// </summary>
        public static MicrophoneArray Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock after creation, and the
                // inner test stops two racing threads from each creating an instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new MicrophoneArray();
                    }
                }
                return _instance;
            }
        }   
        #endregion

        #region MicrophoneArray Attributes

        [PvtAttribute("/MicrophoneArray/MicrophoneArrayIsPresent", "Determines whether at least 1 MicrophoneArray is present on the system")]
        public bool MicrophoneArrayPresent
        {
            // The string comparison with == is ordinal and case-sensitive, so the node type must
            // match exactly. Processing arrays are not counted here.
            get { return DetectionEngine.MicrophoneArrayApi.GetMicrophoneArrays().FindAll(p => p.Ksnodetype == "KSNODETYPE_MICROPHONE_ARRAY").Count > 0; }
        }

        [PvtAttribute("/MicrophoneArray/ProcessingMicrophoneArrayIsPresent", "Determines whether at least 1 Processing Microphone Array is present on the system")]
        public bool ProcessingMicrophoneArrayPresent
        {
            // Counterpart of the check above for the processing node type. A system may report
            // either kind, both or neither.
            get { return DetectionEngine.MicrophoneArrayApi.GetMicrophoneArrays().FindAll(p => p.Ksnodetype == "KSNODETYPE_PROCESSING_MICROPHONE_ARRAY").Count > 0; }
        }

        [PvtAttribute("/MicrophoneArray/Count", "Returns the total number of MicrophoneArrays and Processing MicrophoneArrays present on the system")]
        public ulong MicrophoneArrayCount
        {
            // Counts every entry whatever its Ksnodetype, so it can exceed the number of devices
            // found by the two presence checks combined.
            get { return (ulong)DetectionEngine.MicrophoneArrayApi.GetMicrophoneArrays().Count; }
        }

        /// <summary>
        /// Gets the first microphone array device in the MicrophoneArrays list.
        /// </summary>
        /// <returns>The first microphone array device in the MicrophoneArrays list.</returns>
        private static MicrophoneArrayDevice GetFirstMicrophoneArray()
        {
            // Queried on each call, so the descriptive properties each take a fresh list and may
            // see different devices if the list changes between reads.
            List<MicrophoneArrayDevice> microphoneArraysList = DetectionEngine.MicrophoneArrayApi.GetMicrophoneArrays();
            if (microphoneArraysList.Count == 0)
            {
                // An empty list yields a new default device rather than an exception, so the
                // descriptive properties return that object's default values.
                return new MicrophoneArrayDevice();
            }
            else
            {
                // Only the first entry is ever reported; any further devices are visible only
                // through the count.
                return microphoneArraysList[0];
            }
        }

        [PvtAttribute("/MicrophoneArray/Description", "Provides the MicrophoneArray description")]
        public string MicrophoneArrayDescription
        {
            get{return GetFirstMicrophoneArray().Description;}
        }

        [PvtAttribute("/MicrophoneArray/DeviceInterface", "Provides MicrophoneArray device interface info")]
        public string MicrophoneArrayDeviceInterface
        {
            get { return GetFirstMicrophoneArray().DeviceInterface; }
        }

        [PvtAttribute("/MicrophoneArray/FriendlyName", "Provides MicrophoneArray FriendlyName")]
        public string MicrophoneArrayFriendlyName
        {
            get { return GetFirstMicrophoneArray().FriendlyName; }
        }

        [PvtAttribute("/MicrophoneArray/AudioEndpointFormFactor", "Provides MicrophoneArray AudioEndpointFormFactor")]
        public string MicrophoneArrayAudioEndpointFormFactor
        {
            // The form factor is converted to text with ToString so that it fits the string-typed
            // test result.
            get { return GetFirstMicrophoneArray().AudioEndpointFormFactor.ToString(); }
        }

        [PvtAttribute("/MicrophoneArray/AudioEndpointGuid", "Provides MicrophoneArray AudioEndpointGuid")]
        public string MicrophoneArrayAudioEndpointGuid
        {
            get { return GetFirstMicrophoneArray().AudioEndpointGuid; }
        }

        #endregion
    }
}
