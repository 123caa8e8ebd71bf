/*
 * Hands out the shared platform, driver and TPM library objects through static getters, each
 * running inside a Tracer scope named after the class. Only the driver getter translates a
 * failure: a TypeInitializationException raised while the driver singleton is first touched
 * becomes a DriverLibException.
 */
using System;
using Intel.PVT.Detection.Chuck.Platform;
using TpmLib.TpmObjModel;
using Intel.PVT.Detection.Driver.DriverLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public class DetectionLibFactory
    {
        public static Chuck.IPlatformLib GetPlatformLib()
        {
            using (new Tracer("DetectionLibFactory"))
            {
                Chuck.IPlatformLib lib = PlatformLib.Instance;
                return lib;
            }
        }

        public static IDriverLibAPI GetPvtDriverLib()
        {
            using (new Tracer("DetectionLibFactory"))
            {
                IDriverLibAPI lib = null;
                try
                {
                    // Touching Instance can run the type's static initialization; if that throws,
                    // the runtime reports it as the TypeInitializationException caught below.
                    lib = ManagedDriverLib.Instance;
                }
                catch (TypeInitializationException e)
                {
                    throw new DriverLibException("Unable to access driver due to error: " + e.Message);
                }
                return lib;
            }
        }

        public static ITpmInfo GetTpmLib()
        {
            using (new Tracer("DetectionLibFactory"))
            {
                ITpmInfo lib = null;

                lib = TpmLib.TpmObjModel.TpmInfo.Instance;

                return lib;
            }
        }
    }
}
