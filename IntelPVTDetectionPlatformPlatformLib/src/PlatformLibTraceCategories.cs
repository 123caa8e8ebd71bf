/*
 * Log priorities of the platform library's trace entries, passed cast to int as the priority of
 * Logger.Write, on the project's scale from 1 for errors to 4 for trace detail.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public enum PlatformLibTraceCategories
    {
        Errors = 1,
        Diagnostics = 3,
        Verbose1 = 4
    }
}
