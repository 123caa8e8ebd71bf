/*
 * The one dispatcher that the conformance engine gives its tests. The engine adds its detectors in
 * order (system instrumentation, forms, XPath, file, data-set operations); each request goes to
 * the first detector that claims its path. A path that no detector claims is a DetectionException.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Hands each path to the detector that claims it.
    /// </summary>
    public class DetectionEngineDispatcher : IDetectionDispatcher
    {
        private const string THIS_MODULE = "DetectionEngineDispatcher";

        /// <summary>
        /// The detectors in the order they were added; the first to claim a path answers it.
        /// </summary>
        private readonly List<PvtDetector> _detectors = new List<PvtDetector>();

        /// <summary>
        /// Adds a detector after those already added.
        /// </summary>
        /// <param name="detector">The detector to ask about paths.</param>
        public void AddDetector(PvtDetector detector)
        {
            _detectors.Add(detector);
        }

        /// <summary>
        /// Detects the value at a path through the first detector that claims it.
        /// </summary>
        /// <param name="path">Path of the value.</param>
        /// <returns>The value converted to T.</returns>
        public T DetectIngredient<T>(string path)
        {
            using (new Tracer(THIS_MODULE))
            {
                foreach (PvtDetector detector in _detectors)
                {
                    if (detector.ClaimsPath(path))
                    {
                        return detector.Detect<T>(path);
                    }
                }

                string msg = "No detector answers the path " + path;
                Logger.Write(msg, THIS_MODULE, (int)Loglevel.ERR);
                throw new DetectionException(msg);
            }
        }
    }   // class DetectionEngineDispatcher
}   // namespace Intel.PVT.DetectionEngineDispatcher
