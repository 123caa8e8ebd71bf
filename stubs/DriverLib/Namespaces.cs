// Stand-in for the PVT kernel driver's managed wrapper: namespaces of the driver library that the
// project's files import but from which they use no type. An assembly records a namespace only
// through the types in it, so each holds one internal, empty marker class; nothing uses them.
namespace Intel.PVT.Detection.Driver
{
}

namespace Intel.PVT.Detection.Driver.DriverLib.PciBus
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Detection.Driver.USBDecode
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Detection.Driver.Interface
{
    internal static class NamespaceMarker
    {
    }
}
