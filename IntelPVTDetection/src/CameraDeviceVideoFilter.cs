/*
 * Describes one video format a camera offers. It stores the media type GUIDs, bit rates, frame
 * time and frame size copied from the DirectShow format header. Every property is an XML
 * attribute, so formats can be written to and read back from simulation files, and the empty
 * constructor serves XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace Intel.PVT.Detection
{
    public class CameraDeviceVideoFilter
    {
        public CameraDeviceVideoFilter()
        {
        }

        public CameraDeviceVideoFilter(Guid majorType, Guid subType, ulong bitRate, ulong bitErrorRate, long avgTimePerFrame, long width, long height)
        {
            MajorType = majorType;
            SubType = subType;
            BitRate = bitRate;
            BitErrorRate = bitErrorRate;
            AvgTimePerFrame = avgTimePerFrame;
            Width = width;
            Height = height;
        }

        [XmlAttribute]
        public Guid MajorType { get; set; }
            
        [XmlAttribute]
        public Guid SubType { get; set; }
            
        [XmlAttribute]
        public ulong BitRate { get; set; }
            
        [XmlAttribute]
        public ulong BitErrorRate { get; set; }
            
        /// <summary>
        /// Keeps the raw value from the video info header; no unit conversion happens here.
        /// </summary>
        [XmlAttribute]
        public long AvgTimePerFrame { get; set; }
            
        [XmlAttribute]
        public long Width { get; set; }
            
        [XmlAttribute]
        public long Height { get; set; }
        
    }
}
