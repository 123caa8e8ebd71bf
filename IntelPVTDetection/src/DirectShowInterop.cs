/*
 * COM declarations of the DirectShow (strmif.h, amvideo.h, ocidl.h) interfaces, classes and
 * structures that CameraDeviceContainer uses to list video capture devices and their formats.
 * Interface methods are declared in vtable order; methods before the ones called are declared
 * only to hold their slots. The structures have the native layouts, because the caller checks
 * Marshal.SizeOf(VIDEO_STREAM_CONFIG_CAPS) against the size DirectShow reports.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Intel.PVT.Detection
{
    /// <summary>
    /// CLSID_SystemDeviceEnum: enumerates the devices of a category
    /// </summary>
    [ComImport, Guid("62BE5D10-60EB-11D0-BD3B-00A0C911CE86")]
    internal class SystemDeviceEnumerator
    {
    }

    /// <summary>
    /// CLSID_CaptureGraphBuilder2
    /// </summary>
    [ComImport, Guid("BF87B6E1-8C27-11D0-B3F0-00AA003761C5")]
    internal class CaptureGraphBuilder2
    {
    }

    [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator([In] ref Guid pType, [Out] out IEnumMoniker ppEnumMoniker, [In] int dwFlags);
    }

    /// <summary>
    /// Only passed to FindInterface, so no method is declared.
    /// </summary>
    [ComImport, Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IBaseFilter
    {
    }

    [ComImport, Guid("93E5A4E0-2D50-11D2-ABFA-00A0C9C6E38D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICaptureGraphBuilder2
    {
        [PreserveSig]
        int SetFiltergraph([In] IntPtr pfg);

        [PreserveSig]
        int GetFiltergraph([Out] out IntPtr ppfg);

        [PreserveSig]
        int SetOutputFileName([In] ref Guid pType, [In, MarshalAs(UnmanagedType.LPWStr)] string lpstrFile,
            [Out] out IntPtr ppf, [Out] out IntPtr ppSink);

        [PreserveSig]
        int FindInterface([In] ref Guid pCategory, [In] ref Guid pType, [In] IBaseFilter pf, [In] ref Guid riid,
            [Out] out IntPtr ppint);
    }

    [ComImport, Guid("C6E13340-30AC-11D0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAMStreamConfig
    {
        [PreserveSig]
        int SetFormat([In] IntPtr pmt);

        [PreserveSig]
        int GetFormat([Out] out IntPtr ppmt);

        [PreserveSig]
        int GetNumberOfCapabilities(ref int piCount, ref int piSize);

        /// <summary>
        /// ppmt is an AM_MEDIA_TYPE allocated by the callee; pSCC receives one
        /// VIDEO_STREAM_CONFIG_CAPS.
        /// </summary>
        [PreserveSig]
        int GetStreamCaps([In] int iIndex, [Out] out IntPtr ppmt, [In] IntPtr pSCC);
    }

    /// <summary>
    /// A failing Read throws COMException.
    /// </summary>
    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyBag
    {
        void Read([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [Out, MarshalAs(UnmanagedType.Struct)] out object pVar,
            [In, MarshalAs(UnmanagedType.Interface)] object pErrorLog);
    }

    /// <summary>
    /// AM_MEDIA_TYPE
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AM_MEDIA_TYPE
    {
        public Guid majortype;
        public Guid subtype;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bFixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)]
        public bool bTemporalCompression;
        public uint lSampleSize;
        public Guid formattype;
        public IntPtr pUnk;
        public int cbFormat;
        public IntPtr pbFormat;
    }

    /// <summary>
    /// VIDEO_STREAM_CONFIG_CAPS (128 bytes)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VIDEO_STREAM_CONFIG_CAPS
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct SIZE
        {
            public int cx;
            public int cy;
        }

        public Guid guid;
        public uint VideoStandard;
        public SIZE InputSize;
        public SIZE MinCroppingSize;
        public SIZE MaxCroppingSize;
        public int CropGranularityX;
        public int CropGranularityY;
        public int CropAlignX;
        public int CropAlignY;
        public SIZE MinOutputSize;
        public SIZE MaxOutputSize;
        public int OutputGranularityX;
        public int OutputGranularityY;
        public int StretchTapsX;
        public int StretchTapsY;
        public int ShrinkTapsX;
        public int ShrinkTapsY;
        public long MinFrameInterval;
        public long MaxFrameInterval;
        public int MinBitsPerSecond;
        public int MaxBitsPerSecond;
    }

    /// <summary>
    /// BITMAPINFOHEADER (40 bytes)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    /// <summary>
    /// VIDEOINFOHEADER (88 bytes), the format block of FORMAT_VideoInfo
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VIDEOINFOHEADER
    {
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        public RECT rcSource;
        public RECT rcTarget;
        public uint dwBitRate;
        public uint dwBitErrorRate;
        public long AvgTimePerFrame;
        public BITMAPINFOHEADER bmiHeader;
    }
}
