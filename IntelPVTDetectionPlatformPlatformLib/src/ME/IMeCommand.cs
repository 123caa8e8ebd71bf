/*
 * Declares a firmware command that supplies its request bytes, checks a response and names its
 * client by Guid, plus a separate status-word contract.
 */
using System;

namespace Intel.PVT.Detection.Platform.PlatformLib.ME
{
    public interface IMeCommand
    {
        byte[] GetCommand();
        bool VerifyResponse(byte[] response);

        Guid ClientGuid
        {
            get;
        }
    }

    public interface IStatus2
    {
        uint STATUS
        {
            get;
        }
    }
}
