/*
 * Answers power-standby questions from recorded platform data, and falls back to a live PowerHW
 * reading whenever a recorded value is missing or unusable.
 */
using System;
using System.Linq;
using Intel.PVT.Detection.Platform.PlatformLib.Acpi;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    public class PowerInfoSim : IPowerApi
    {
        public readonly AlwaysOnAlwaysConnected _powerInfo;
        public readonly PowerHW _powerHW = new PowerHW();
        public PowerInfoSim(AlwaysOnAlwaysConnected powerInfo)
        {
            _powerInfo = powerInfo;
        }

        /// <summary>
        /// aoac is used only if it reads "true" or "false", in any case. For example, "True"
        /// returns true, while "yes" or null defer to hardware.
        /// </summary>
        public bool IsConnectedStandbySupported()
        {
            if(_powerInfo.aoac != null)
            {
                if (_powerInfo.aoac.ToLower() == "true" || _powerInfo.aoac.ToLower() == "false")
                    return Convert.ToBoolean(_powerInfo.aoac);
            }
            return _powerHW.IsConnectedStandbySupported();           
        }

        /// <summary>
        /// All four must hold: no S3, no connected standby, the FADT low-power flag set, and an OS
        /// name containing "Windows 10".
        /// </summary>
        public bool IsModernStandbySupported()
        {
            string osName = DetectionEngine.OsInfoApi.GetOsName();
            return (!HasS3State && !IsConnectedStandbySupported() && IsLowPowerCapable && osName.Contains("Windows 10"));
        }

        public bool IsLowPowerCapable
        {
            get
            {
                try
                {
                    // Any failure fetching or parsing the FADT, including an empty table list,
                    // reports false instead of throwing.
                    var fadt = new FadtTable(DetectionEngine.AcpiRegistryApi.GetTable("FADT")[0].RawBytes);
                    return ((fadt.Flags & 0x200000u) != 0);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool HasS3State
        {
            get { 
                // Unlike aoac, any non-empty recorded value is used. Only "true"
                // (case-insensitive) gives true; everything else gives false.
                if (!string.IsNullOrEmpty(_powerInfo.HasS3State))
                {
                    return (_powerInfo.HasS3State.ToLower().Equals("true"));
                }
                return _powerHW.HasS3State;
            }
        }
    }
}
