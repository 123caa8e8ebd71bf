namespace Intel.ConformanceApps.PVT.BVTWizard.Xaml
{
    /// <summary>
    /// Extracted all hardcoded strings from XAML into managed wrapper class.
    /// </summary>
    public class XamlConstants
    {
        /// <summary>
        /// Intel legacy app name
        /// </summary>
        public const string VT_APP_NAME = "Intel(R) Brand Verification Tool";

        /// <summary>
        /// Intel new app name
        /// </summary>
        public const string VT_DISPLAY_NAME = "Intel® Brand Verification Tool";

        /// <summary>
        /// Intel legacy executable file name
        /// </summary>
        public const string VT_WIZARD_EXE_NAME = "BVTWizard.exe";

        /// <summary>
        /// Intel new executable file name
        /// </summary>
        public const string VT_LAUNCHER_EXE_NAME = "BVT.exe";

        /// <summary>
        /// Intel legacy VR upgrade detect mechanism using registry path
        /// </summary>
        public const string VT_LAUNCHER_REGISTRY_PATH = @"Software\Intel\BVT";

        /// <summary>
        /// Short name
        /// </summary>
        public const string VT_APP = "BVT";
    }
}
