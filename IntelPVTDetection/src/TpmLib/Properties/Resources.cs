/*
 * The class of the TPM library's resources (Resources.resx beside this file, embedded as
 * TpmLib.Properties.Resources): the TPM vendor names, keyed by vendor ID. GetString answers null
 * for an ID the table does not hold.
 */
using System.Resources;

namespace TpmLib.Properties
{
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return _resourceManager ??
                       (_resourceManager = new ResourceManager("TpmLib.Properties.Resources", typeof(Resources).Assembly));
            }
        }
    }
}
