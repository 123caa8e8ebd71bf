/*
 * Holds the tool's data directory for the detection code: the conformance engine sets it when its
 * data directory is assigned, and the OS detector reads the MobileMark result files from its
 * Attachments folder when running under the OQM tool.
 * The class sits in Intel.PVT.Detection, which both its users see (the OS detector is in it and the
 * engine imports it); Intel.PVT.Common cannot hold a class of this name because
 * Intel.PVT.Common.Utilities is a namespace.
 */
namespace Intel.PVT.Detection
{
    public static class Utilities
    {
        private static string _mobileMarkAttachementLocation;

        /// <summary>
        /// The directory whose Attachments folder holds the MobileMark result files.
        /// </summary>
        public static string GetMobileMarkAttachementLocation()
        {
            return _mobileMarkAttachementLocation;
        }

        public static void SetMobileMarkAttachementLocation(string location)
        {
            _mobileMarkAttachementLocation = location;
        }
    }
}
