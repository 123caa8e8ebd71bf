/*
 * Returns mobile broadband adapters either from a list passed in or from one query of the Windows
 * Mobile Broadband API. The list lives in a static field shared by all instances, so a constructor
 * given a list replaces the result for every container. Until that happens, the first hardware
 * query's result is reused, even an empty one left by a failure.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using MbnApi;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class BroadbandContainer : IBroadbandApi
    {
        /// <summary>
        /// Null means hardware has not been queried yet; any non-null list, empty or not, is
        /// returned as is.
        /// </summary>
        private static List<BroadbandAdapter> _adapters = null;

        #region Ctor
        public BroadbandContainer(List<BroadbandAdapter> adapters)
        {
            _adapters = adapters;
        }

        public BroadbandContainer()
        {
        }
        #endregion

        #region Methods

        public List<BroadbandAdapter> GetBroadbandInfo()
        {
            return _adapters ?? (_adapters = BuildAdaptersList());
        }
        #endregion

        #region helper

        private static List<BroadbandAdapter> BuildAdaptersList()
        {
            try
            {
                List<BroadbandAdapter> tempAdapterList = new List<BroadbandAdapter>();
                Guid mobileBroadbandCardMbnInterfaceManagerCLSID_Guid = new Guid("BDFEE05B-4418-11DD-90ED-001C257CCFF1");
                // The interface manager is created from its CLSID through COM activation. Each
                // reported interface's capabilities then supply the device ID, manufacturer and
                // model.
                IMbnInterfaceManager mbnInterfaceManagerInterface =
                    (IMbnInterfaceManager) (MbnInterfaceManager) Activator.CreateInstance(Marshal.GetTypeFromCLSID(
                                                                        mobileBroadbandCardMbnInterfaceManagerCLSID_Guid));

                foreach (IMbnInterface mbnInterface in mbnInterfaceManagerInterface.GetInterfaces())
                {
                    BroadbandAdapter tempAdapter = new BroadbandAdapter();
                    MBN_INTERFACE_CAPS mbnInterfaceCapabilities = mbnInterface.GetInterfaceCapability();
                    // Only the none, GSM and CDMA classes get names; any other value leaves
                    // ConnectionType empty.
                    switch (mbnInterfaceCapabilities.cellularClass)
                    {
                        case MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_NONE:
                            tempAdapter.ConnectionType = "None";
                            break;
                        case MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_GSM:
                            tempAdapter.ConnectionType = "GSM";
                            break;
                        case MBN_CELLULAR_CLASS.MBN_CELLULAR_CLASS_CDMA:
                            tempAdapter.ConnectionType = "CDMA";
                            break;
                        default:
                            tempAdapter.ConnectionType = string.Empty;
                            break;
                    }

                    tempAdapter.DeviceId = mbnInterfaceCapabilities.deviceID;
                    tempAdapter.Manufacturer = mbnInterfaceCapabilities.manufacturer;
                    tempAdapter.Model = mbnInterfaceCapabilities.model;
                
                    Logger.Write("Found mobile broadband adapter " + tempAdapter.Model, "BroadbandContainer", 
                        (int)Priority.Information);

                    tempAdapterList.Add(tempAdapter);
                }
                return tempAdapterList;
            }
            catch (Exception ex)
            {
                // Any exception, whether from creating the COM object or from reading an
                // interface, drops the adapters found so far. The empty list returned here is then
                // stored by GetBroadbandInfo.
                Logger.Write("Broadband Api detection exception, ex = " + ex.Message, "BroadbandContainer", (int)Priority.High);
                return new List<BroadbandAdapter>();
            }
        }
        #endregion


    }
}
