/*
 * Exposes the local machine's system fingerprint and throws BvtUiException when it cannot be
 * built.
 */
using Intel.PVT.ApplicationModel.SystemFingerprint;
using Intel.PVT.Common.Exceptions;


namespace Intel.ConformanceApps.PVT
{
    public class SystemInfo
    {
        private static SystemFingerprintInfo _systemInfo;

        /// <summary>
        /// Each read builds a new fingerprint from a fresh factory and stores it in the static
        /// field, so repeated reads repeat the collection.
        /// </summary>
        public static SystemFingerprintInfo SysInfo
        {
            get
            {
                SetSystemFingerprintInfo();
                return _systemInfo;
            }
        }

        private static void SetSystemFingerprintInfo()
        {
            SystemFingerprintFactory fingerprintFactory = new SystemFingerprintFactory();
            if (fingerprintFactory == null)
            {
                throw new BvtUiException("Unable to get system information.", "SystemInfo.cs");
            }
            _systemInfo = fingerprintFactory.Create("Local Host Fp Info");
            if (_systemInfo == null)
            {
                throw new BvtUiException("Unable to get system information.", "SystemInfo.cs");
            }
        }
    }
}
