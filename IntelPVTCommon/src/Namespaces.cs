/*
 * Namespaces of the common library that the project's files import but from which they use no
 * type. An assembly records a namespace only through the types in it, so each holds one internal,
 * empty marker class; nothing uses them.
 * Intel.PVT.Common.Logger is one of them: it is a namespace, not a class, so that the bare name
 * Logger in files importing both Intel.PVT.Common and Enterprise Library's logging namespace stays
 * Enterprise Library's Logger. (Inside namespace Intel.PVT.Common itself the bare name Logger
 * therefore means this namespace; code there writes the logger's full name.)
 */
namespace Intel.PVT.Common.Logger
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.Exceptions.Platform
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.Exceptions.Driver
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.Utilities
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.Utility
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.VisualTrace
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.ExtensionMethods
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.Chipset
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Common.Lib
{
    internal static class NamespaceMarker
    {
    }
}

namespace Intel.PVT.Platform.Definitions
{
    internal static class NamespaceMarker
    {
    }
}
