/*
 * Declares a single query that returns the WiGig adapter.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;
using LOG = Intel.PVT.Common.CommonTools.Constants;
using Intel.PVT.Common.Exceptions.Platform;

namespace Intel.PVT.Detection.Platform.PlatformLib.WigigData
{
    public interface IWigig
    {
        WigigAdapter GetWigigAdapter();
    }
}
