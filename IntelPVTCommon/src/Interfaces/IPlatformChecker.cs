/*
 * Declares the check of whether the platform is one that a validator's rules apply to.
 * Implemented by PlatformChecker2013, PlatformChecker2014 and GeneralPlatformChecker.
 */
namespace Intel.PVT.Common
{
    public interface IPlatformChecker
    {
        bool MeetsPlatformRequirements();
    }
}
