/*
 * Declares operating system and computer name queries, each returned as a string.
 */
namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public interface IOsApi
    {
        string GetOsName();

        string GetOsLanguage();

        string GetOsBitSize();

        string GetComputerName();
    }
}
