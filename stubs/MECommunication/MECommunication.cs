// Stand-in for the ME/HECI driver interface (MECommunication), which opens the Intel Management
// Engine Interface (HECI/MEI) device, connects to the firmware client named by the command's
// ClientGuid, sends the command and returns the firmware's reply, caching replies until
// ClearCachedMeResponses. There is no HECI driver or ME device here: the driver reports itself not
// installed, and executing a command throws DetectionException, which the ME, AMT and platform-dump
// callers already log and report as an undetected value.
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public class MECommunication
    {
        private const string NO_HECI = "The HECI driver is not installed: no Management Engine interface on this machine";

        private readonly string _commandName;

        /// <param name="commandName">name of the command, for messages</param>
        public MECommunication(string commandName)
        {
            _commandName = commandName;
        }

        /// <summary>
        /// Forgets the replies received so far; none are ever received here
        /// </summary>
        public static void ClearCachedMeResponses()
        {
        }

        public bool IsHeciDriverInstalled()
        {
            return false;
        }

        /// <summary>
        /// Sends the command to its firmware client and returns the reply
        /// </summary>
        public byte[] ExecuteCommand(IMeCommand command)
        {
            throw new DetectionException(string.Format("{0}: {1}", _commandName, NO_HECI));
        }
    }
}
