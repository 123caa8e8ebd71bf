/*
 * Namespaces that the wizard's files import but from which they use no type: the wizard's own
 * types all live in Intel.ConformanceApps.PVT, where every file sees them. Declaring the
 * namespaces lets those using lines resolve.
 */
namespace Intel.ConformanceApps.UX
{
}

namespace Intel.ConformanceApps.EventsApi
{
}

namespace Intel.ConformanceApps.PVT.Windows
{
}
