/*
 * Answers Thunderbolt queries from a recorded controller description rather than from hardware.
 */
using Intel.PVT.Detection.Platform.PlatformLib.PciExpress;
using Intel.PVT.Detection.Platform.PlatformLib.ThunderboltData;

namespace Intel.PVT.Detection.ThunderboltController
{
    public class TbSim : ITbApi
    {
        private readonly TbControllerInfo _tbInfo;
        public bool IsThunderboltForcePowerSetToSkip { get; set; }

        private readonly TbHw _tbHw = new TbHw();
        public TbSim(TbControllerInfo tbInfo)
        {
            _tbInfo = tbInfo;
        }

        public TbControllerInfo GetThunderboltInfo()
        {
            var pciEx = new PciExEnumeratorSim();

            // Each call returns a new TbControllerInfo copied from the input, with null strings
            // replaced by empty ones. The force-power flag comes from the input, not from this
            // class's own IsThunderboltForcePowerSetToSkip property.
            var powerStatus = _tbInfo.PowerUpStatus ?? "";
            var forcePowerSkipped = _tbInfo.IsThunderboltForcePowerSetToSkip;

            var deviceId = _tbInfo.DeviceID;
            var subSystemId = _tbInfo.SubSystemID;

            var description = _tbInfo.Description ?? "";
            var driverVersion = _tbInfo.DriverVersion ?? "";

            return new TbControllerInfo(powerStatus, forcePowerSkipped, deviceId, subSystemId, description, driverVersion);
        }

        public string ExecutePowerCommand(string powerOption)
        {
            // The result depends only on the input's PowerUpStatus, with "Unknown" when it is
            // null, whatever option is passed.
            return _tbInfo.PowerUpStatus ?? "Unknown";
       }
    }
}
