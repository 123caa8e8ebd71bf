/*
 * Settings the wizard hands to a test's own program before starting it.
 */
namespace Intel.PVT.ApplicationModel.TestInfo
{
    public class Parameters
    {
        /// <summary>
        /// Written to the registry as RemoteWizardMode for the test program to read.
        /// </summary>
        public string Mode { get; set; }
    }
}
