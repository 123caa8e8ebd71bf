/*
 * Lists video capture devices through DirectShow, or returns a list supplied for simulation.
 * GetCameras fills a static list on first use, so all instances share one result: the first list
 * built or passed in is kept until a constructor replaces it. Building walks the video input
 * device category and reads each device's name properties from its property bag. It then asks the
 * capture graph builder for the stream configuration interface and turns each capability with a
 * VideoInfo format into a CameraDeviceVideoFilter. Any exception in this chain is logged and
 * yields an empty list.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    using Intel.PVT.Detection;

    using Microsoft.Practices.EnterpriseLibrary.Logging;

    public class CameraDeviceContainer : ICameraApi
    {
        /// <summary>
        /// Shared by all instances. Null means the list is not built yet; an empty list counts as
        /// built and is returned without enumerating again.
        /// </summary>
        private static List<CameraDevice> _cameras;

        #region Consts
        private const string CLSID_VideoInputDeviceCategory = "860BB310-5D01-11d0-BD3B-00A0C911CE86";
        private const int S_OK = 0;
        #endregion
        #region Ctor
        public CameraDeviceContainer(List<CameraDevice> cameras)
        {
            // Replaces the shared list for all instances, including one created earlier for
            // hardware. Passing null makes the next GetCameras enumerate hardware.
            _cameras = cameras;
        }

        public CameraDeviceContainer()
        {
        }
        #endregion

        #region Methods
        public List<CameraDevice> GetCameras()
        {
            return _cameras ?? (_cameras = BuildCameraList());
        }
        #endregion

        #region helper
        private static List<CameraDevice> BuildCameraList()
        {
            // A failure on any one device, such as a missing stream configuration interface, ends
            // the whole loop in the catch. So one bad device produces an empty list rather than a
            // partial one.
            try
            {
                 List<CameraDevice> tmpCameraList = new List<CameraDevice>();
                 IEnumMoniker enumMoniker = CreateVideoDeviceMonikerEnumerator();
                 var moniker = new IMoniker[1];
                 // use marshal class to avoid pinvoke declaration for IEnumMoniker.Next,
                 // as declared in the IDL it has an out parameter for the number of monikers it returns,
                 // with the meaning fetched count, which according to the COM spec needs to be non-NULL,
                 // even though the documentation for the C# sample claims otherwise
                 var ptrNumMonikersReturned = Marshal.AllocHGlobal(sizeof(int));
                 try
                 {
                 // Next returns S_OK only while it delivers a moniker; any other result, including
                 // the end of the enumeration, stops the loop.
                 while (enumMoniker.Next(1, moniker, ptrNumMonikersReturned) == S_OK)
                 {
                    CameraDevice camera = CreateCamera(moniker[0]);

                    // The stream configuration interface is obtained per device and used only to
                    // fill that camera's filters before the camera is added.
                    IAMStreamConfig streamConfigInterface = GetStreamConfigInterface(moniker[0]);
                    AddCameraFilters(streamConfigInterface, camera);

                    tmpCameraList.Add(camera);
                 }
                 }
                 finally
                 {
                     Marshal.FreeHGlobal(ptrNumMonikersReturned);
                 }
                 return tmpCameraList;
            }
            catch (Exception ex)
            {
                Logger.Write("CameraDevice detection exception, ex = " + ex.Message, "CameraDevice", (int) Priority.High);
                return new List<CameraDevice>();
            }
        }

        private static IEnumMoniker CreateVideoDeviceMonikerEnumerator()
        {
            // The category GUID selects video input devices, and the enumerator comes from the
            // SystemDeviceEnumerator COM class. If no enumerator comes back, the first Next call
            // in BuildCameraList throws, and that method's catch returns an empty list.
            Guid classType = new Guid(CLSID_VideoInputDeviceCategory);
            IEnumMoniker enumMoniker;
            ((ICreateDevEnum)new SystemDeviceEnumerator()).CreateClassEnumerator(ref classType,
                                                                                 out enumMoniker,
                                                                                 0);

            return enumMoniker;
        }

        private static void AddCameraFilters(IAMStreamConfig configInterface, CameraDevice cameraDevice)
        {
            int numberOfCapabilities = 0;
            int sizeWritten = 0;
            configInterface.GetNumberOfCapabilities(ref numberOfCapabilities, ref sizeWritten);
            // GetNumberOfCapabilities reports the capability count and the byte size of each
            // capability structure. CreateCameraFilter marshals every capability into exactly
            // VIDEO_STREAM_CONFIG_CAPS, so a different size leaves the camera with no filters.
            if (sizeWritten != Marshal.SizeOf(typeof (VIDEO_STREAM_CONFIG_CAPS)))
            {
                return;
            }

            // Indexes run from 0 to count-1. A null filter marks a non-VideoInfo format or a
            // format block that is too small, and it is skipped.
            for (int index = 0; index < numberOfCapabilities; index++)
            {
                CameraDeviceVideoFilter filter = CreateCameraFilter(configInterface, index);
                if (filter != null)
                {
                    cameraDevice.VideoFilters.Add(filter);
                }
            }
        }

        private static IAMStreamConfig GetStreamConfigInterface(IMoniker moniker)
        {
            Guid CAPTURE_GUID = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
            Guid STREAM_CONFIG_GUID = new Guid("C6E13340-30AC-11d0-A18C-00A0C9118956");
            Guid PREVIEW = new Guid("73646976-0000-0010-8000-00AA00389B71");
            Guid FILTER_GUID = new Guid("56a86895-0ad4-11ce-b03a-0020af0ba770");

            // The moniker is bound to the device filter object. FindInterface then searches that
            // filter, using the given category and type GUIDs, for the stream configuration
            // interface. A null filter or a non-zero HRESULT throws, which BuildCameraList turns
            // into an empty list.
            ICaptureGraphBuilder2 captureGraphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();

            object filter;
            moniker.BindToObject(null, null, ref FILTER_GUID, out filter);
            if (filter == null)
            {
                throw new Exception("moniker BindToObject failed");
            }

            IBaseFilter baseFilter = (IBaseFilter)filter;

            IntPtr streamConfigInterfacePtr;
            int hrValue = captureGraphBuilder.FindInterface(ref CAPTURE_GUID, ref PREVIEW, baseFilter, ref STREAM_CONFIG_GUID, out streamConfigInterfacePtr);
            if (hrValue != S_OK)
            {
                throw new Exception(string.Format("FindInterface failed, hresult = 0x{0:X}", hrValue));
            }

            // The raw interface pointer is wrapped as a runtime callable wrapper and cast to
            // IAMStreamConfig.
            object streamConfigInterface = Marshal.GetObjectForIUnknown(streamConfigInterfacePtr);
            return (IAMStreamConfig) streamConfigInterface;
        }
        
        private static CameraDevice CreateCamera(IMoniker moniker)
        {
            Guid PROPERTY_BAG_GUID = new Guid("55272A00-42CB-11CE-8135-00AA004BB851");
            object bagObject;
            // Device names come from the moniker's property bag, and a bind that yields no bag
            // throws.
            moniker.BindToStorage(null, null, ref PROPERTY_BAG_GUID, out bagObject);
            if (bagObject == null)
            {
                throw new Exception("moniker BindToStorage failed");
            }

            IPropertyBag bag = (IPropertyBag) bagObject;
            // Any property that cannot be read becomes an empty string, so a device without a
            // DevicePath is still listed.
            var description = GetPropertyValue(bag, "Description");
            var friendlyName = GetPropertyValue(bag, "FriendlyName");
            var devicePath = GetPropertyValue(bag, "DevicePath");
            return new CameraDevice(description, friendlyName, devicePath);
        }

        private static string GetPropertyValue(IPropertyBag bag, string propertyName)
        {
            // Any exception from Read, or from the cast when the value is not a string, is logged
            // at low priority and turned into string.Empty.
            try
            {
                object value;
                bag.Read(propertyName, out value, null);
                return (string)value;
            }
            catch (Exception)
            {
                Logger.Write("Exception when trying to retrieve property name = " + propertyName, "CameraDevice", (int)Priority.Low);
                return string.Empty;
            }
        }

        private static CameraDeviceVideoFilter CreateCameraFilter(IAMStreamConfig streamConfigInterface, int index)
        {
            Guid FORMAT_VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
            CameraDeviceVideoFilter filter = null;
            // The caps buffer is sized for VIDEO_STREAM_CONFIG_CAPS, matching the size check in
            // AddCameraFilters. GetStreamCaps writes the capability there and returns the media
            // type through mediaTypePtr.
            IntPtr caps = Marshal.AllocHGlobal(Marshal.SizeOf(typeof (VIDEO_STREAM_CONFIG_CAPS)));
            IntPtr mediaTypePtr;
            int hr = streamConfigInterface.GetStreamCaps(index, out mediaTypePtr, caps);
            if (hr != S_OK)
            {
                Marshal.FreeHGlobal(caps);
                throw new Exception(string.Format("GetStreamCaps failed, HRESULT = 0x{0:X}", hr));
            }

            AM_MEDIA_TYPE mediaType = (AM_MEDIA_TYPE) Marshal.PtrToStructure(mediaTypePtr, typeof (AM_MEDIA_TYPE));
            VIDEO_STREAM_CONFIG_CAPS simpleVideoCaps = (VIDEO_STREAM_CONFIG_CAPS) Marshal.PtrToStructure(caps, typeof (VIDEO_STREAM_CONFIG_CAPS));
            
            // ignore any caps that aren't video info header types
            if (mediaType.formattype == FORMAT_VideoInfo)
            {
                // The format block must be at least as large as VIDEOINFOHEADER before it is read
                // from pbFormat; otherwise this capability yields no filter.
                if (mediaType.cbFormat >= Marshal.SizeOf(typeof(VIDEOINFOHEADER)))
                {
                    VIDEOINFOHEADER videoInfoHeader = (VIDEOINFOHEADER)Marshal.PtrToStructure(mediaType.pbFormat, typeof(VIDEOINFOHEADER));
                    BITMAPINFOHEADER bitmapInfoHeader = videoInfoHeader.bmiHeader;
                    // Logs the format's own dimensions next to the capability's maximum output
                    // size and granularity. Those capability values are only logged, not stored in
                    // the filter.
                    Logger.Write(
                        string.Format(
                            "BITMAPINFOHEADER biHeight = {0}, biWidth = {1}, VIDEO_STREAM_CONFIG_CAPS maxHeight = {2}, maxWidth = {3}, OutputGranularityY = {4}, OutputGranularityX = {5}",
                            bitmapInfoHeader.biHeight,
                            bitmapInfoHeader.biWidth,
                            simpleVideoCaps.MaxOutputSize.cy,
                            simpleVideoCaps.MaxOutputSize.cx,
                            simpleVideoCaps.OutputGranularityY,
                            simpleVideoCaps.OutputGranularityX),
                        "Camera",
                        (int)Priority.Information);                    
                    
                    // Width and Height come from this format's bitmap header, not from
                    // MaxOutputSize, so each filter describes one concrete format. biHeight is
                    // copied with its sign.
                    filter = new CameraDeviceVideoFilter
                        {
                            AvgTimePerFrame = videoInfoHeader.AvgTimePerFrame,
                            BitErrorRate = videoInfoHeader.dwBitErrorRate,
                            BitRate = videoInfoHeader.dwBitRate,
                            Height = bitmapInfoHeader.biHeight,
                            MajorType = mediaType.majortype,
                            SubType = mediaType.subtype,
                            Width = bitmapInfoHeader.biWidth
                        };
                }
            }

            // The media type, its format block and the caps buffer are released whether or not a
            // filter was made. The returned filter holds only value copies.
            Marshal.FreeCoTaskMem(mediaType.pbFormat);
            Marshal.FreeCoTaskMem(mediaTypePtr);
            Marshal.FreeHGlobal(caps);

            return filter;
        }
        #endregion
    }
}
