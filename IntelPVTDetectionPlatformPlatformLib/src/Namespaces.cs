/*
 * Namespaces of the detection assembly that the platform dump (PlatformDumpContainer) imports
 * but from which it uses no type. An assembly records a namespace only through the types in it,
 * so each holds one internal, empty marker class; nothing uses them.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib.Usb
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Detection.Platform.PlatformLib.USB
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Detection.Platform.PlatformLib.NIC
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Detection.Tpm
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Detection.PCH
{
    internal static class NamespaceMarker
    {
    }
}
