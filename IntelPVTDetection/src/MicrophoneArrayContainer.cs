/*
 * Lists microphone array endpoints through Windows Core Audio, or returns a list supplied for
 * simulation. Like CameraDeviceContainer, the list is a static field shared by all instances: the
 * first list built or passed in is kept until a constructor replaces it. Building walks the active
 * audio capture endpoints, follows each endpoint's connector to the kernel-streaming pin it is
 * attached to, and keeps the endpoints whose pin category is a microphone array or a processing
 * microphone array, with the names read from the endpoint's property store. Any exception in this
 * chain is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class MicrophoneArrayContainer : IMicrophoneArrayApi
    {
        private const string THIS_MODULE = "MicrophoneArrayContainer";

        /// <summary>
        /// Null means the list is not built yet; an empty list counts as built.
        /// </summary>
        private static List<MicrophoneArrayDevice> _microphoneArrays;

        #region Consts
        private const int E_CAPTURE = 1;
        private const uint DEVICE_STATE_ACTIVE = 1;
        private const int STGM_READ = 0;
        private const uint CLSCTX_ALL = 0x17;
        private const int S_OK = 0;

        private static readonly Guid IID_IDeviceTopology = new Guid("2A07407E-6497-4A18-9787-32F79BD0D98F");
        private static readonly Guid KSNODETYPE_MICROPHONE_ARRAY = new Guid("DFF21BE5-F70F-11D0-B917-00A0C9223196");
        private static readonly Guid KSNODETYPE_PROCESSING_MICROPHONE_ARRAY = new Guid("830A44F2-A32D-476B-BE97-42845673B35A");

        private static readonly PROPERTYKEY PKEY_Device_FriendlyName = new PROPERTYKEY("A45C254E-DF1C-4EFD-8020-67D146A850E0", 14);
        private static readonly PROPERTYKEY PKEY_Device_DeviceDesc = new PROPERTYKEY("A45C254E-DF1C-4EFD-8020-67D146A850E0", 2);
        private static readonly PROPERTYKEY PKEY_DeviceInterface_FriendlyName = new PROPERTYKEY("026E516E-B814-414B-83CD-856D6FEF4822", 2);
        private static readonly PROPERTYKEY PKEY_AudioEndpoint_FormFactor = new PROPERTYKEY("1DA5D803-D492-4EDD-8C23-E0C0FFEE7F0E", 0);
        private static readonly PROPERTYKEY PKEY_AudioEndpoint_GUID = new PROPERTYKEY("1DA5D803-D492-4EDD-8C23-E0C0FFEE7F0E", 4);
        #endregion

        #region Ctor
        public MicrophoneArrayContainer(List<MicrophoneArrayDevice> microphoneArrays)
        {
            // Replaces the shared list for all instances, including one created earlier for
            // hardware.
            _microphoneArrays = microphoneArrays;
        }

        public MicrophoneArrayContainer()
        {
        }
        #endregion

        #region Methods
        public List<MicrophoneArrayDevice> GetMicrophoneArrays()
        {
            return _microphoneArrays ?? (_microphoneArrays = BuildMicrophoneArrayList());
        }
        #endregion

        #region helper
        private static List<MicrophoneArrayDevice> BuildMicrophoneArrayList()
        {
            var arrays = new List<MicrophoneArrayDevice>();
            try
            {
                var enumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
                IMMDeviceCollection endpoints;
                Marshal.ThrowExceptionForHR(enumerator.EnumAudioEndpoints(E_CAPTURE, DEVICE_STATE_ACTIVE, out endpoints));

                uint count;
                Marshal.ThrowExceptionForHR(endpoints.GetCount(out count));
                for (uint i = 0; i < count; i++)
                {
                    IMMDevice endpoint;
                    Marshal.ThrowExceptionForHR(endpoints.Item(i, out endpoint));

                    string ksnodetype = GetKsNodeType(endpoint);
                    if (ksnodetype == null)
                        continue;

                    IPropertyStore properties;
                    Marshal.ThrowExceptionForHR(endpoint.OpenPropertyStore(STGM_READ, out properties));

                    object formFactor = GetProperty(properties, PKEY_AudioEndpoint_FormFactor);
                    arrays.Add(new MicrophoneArrayDevice(ksnodetype,
                        (string)GetProperty(properties, PKEY_Device_FriendlyName) ?? string.Empty,
                        (string)GetProperty(properties, PKEY_Device_DeviceDesc) ?? string.Empty,
                        (string)GetProperty(properties, PKEY_DeviceInterface_FriendlyName) ?? string.Empty,
                        formFactor != null ? (uint)formFactor : 0,
                        (string)GetProperty(properties, PKEY_AudioEndpoint_GUID) ?? string.Empty));
                }
            }
            catch (Exception e)
            {
                Logger.Write("Error listing microphone arrays: " + e.Message, THIS_MODULE, 1);
                arrays = new List<MicrophoneArrayDevice>();
            }
            return arrays;
        }

        /// <summary>
        /// Returns the KSNODETYPE name of the pin the endpoint's first connector is attached to,
        /// or null when that pin is not a microphone array.
        /// </summary>
        private static string GetKsNodeType(IMMDevice endpoint)
        {
            Guid iid = IID_IDeviceTopology;
            object topologyObject;
            Marshal.ThrowExceptionForHR(endpoint.Activate(ref iid, CLSCTX_ALL, IntPtr.Zero, out topologyObject));
            var topology = (IDeviceTopology)topologyObject;

            IConnector connector;
            IConnector connectedTo;
            if (topology.GetConnector(0, out connector) != S_OK || connector.GetConnectedTo(out connectedTo) != S_OK)
                return null;

            Guid subType;
            Marshal.ThrowExceptionForHR(((IPart)connectedTo).GetSubType(out subType));
            if (subType == KSNODETYPE_MICROPHONE_ARRAY)
                return "KSNODETYPE_MICROPHONE_ARRAY";
            if (subType == KSNODETYPE_PROCESSING_MICROPHONE_ARRAY)
                return "KSNODETYPE_PROCESSING_MICROPHONE_ARRAY";
            return null;
        }

        /// <summary>
        /// Returns a string for VT_LPWSTR, a uint for VT_UI4, and null for an empty or other value.
        /// </summary>
        private static object GetProperty(IPropertyStore properties, PROPERTYKEY key)
        {
            PROPVARIANT value;
            Marshal.ThrowExceptionForHR(properties.GetValue(ref key, out value));
            try
            {
                switch (value.vt)
                {
                    case PROPVARIANT.VT_LPWSTR:
                        return Marshal.PtrToStringUni(value.pointerVal);
                    case PROPVARIANT.VT_UI4:
                        return value.uintVal;
                    default:
                        return null;
                }
            }
            finally
            {
                PROPVARIANT.PropVariantClear(ref value);
            }
        }
        #endregion
    }
}
