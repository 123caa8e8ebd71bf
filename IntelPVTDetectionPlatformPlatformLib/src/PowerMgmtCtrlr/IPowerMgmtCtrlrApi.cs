/*
 * Declares where the power management controller sits on the PCI Express bus, as a BdfEx, and
 * whether it is hidden.
 */
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Common.CommonTools;
using Intel.PVT.Common.ExtensionMethods;

namespace Intel.PVT.Detection.Platform.PlatformLib.PowerMgmtCtrlr
{
    /// <summary>
    /// Provides information related to the Power Controller
    /// </summary>
    public interface IPowerMgmtCtrlrApi
    {
        BdfEx PowerManagementControllerBdf { get; }

        bool IsPowerManagementControllerHidden { get; }
    }
}
