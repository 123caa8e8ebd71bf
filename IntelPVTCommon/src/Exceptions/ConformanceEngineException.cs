/*
 * Thrown by the conformance engine and its test items for errors of the engine or of the policy
 * it runs: an unknown operator, a missing dispatcher, a value that cannot be parsed, empty
 * results.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// The conformance engine or its policy is in error.
    /// </summary>
    public class ConformanceEngineException : Exception
    {
        public ConformanceEngineException(string message)
            : base(message)
        {
        }

        public ConformanceEngineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
