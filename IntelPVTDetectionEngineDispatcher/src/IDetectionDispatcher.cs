/*
 * What the conformance engine's tests see of detection: one call that answers a path with a value
 * of the type the test compares. The value's source (system instrumentation, a form, an XML file,
 * a file, an earlier data set) is the dispatcher's business.
 */
namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Answers test paths with detected values.
    /// </summary>
    public interface IDetectionDispatcher
    {
        /// <summary>
        /// Detects the value at a path, converted to T (bool, ulong, string, decimal or Version).
        /// </summary>
        /// <param name="path">Path of the value, for example /OS/OSName.</param>
        /// <returns>The detected value.</returns>
        /// <exception cref="Intel.PVT.Common.Exceptions.DetectionException">No detector answers
        /// the path, the path names nothing, or the value does not convert to T.</exception>
        /// <exception cref="System.Reflection.TargetInvocationException">The getter behind the
        /// path threw; its InnerException is what it threw (a TestFailureException for a check
        /// that failed).</exception>
        T DetectIngredient<T>(string path);
    }   // interface IDetectionDispatcher
}   // namespace Intel.PVT.DetectionEngineDispatcher
