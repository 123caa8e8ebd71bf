/*
 * Thrown when the conformance engine cannot be created, for instance because another application
 * already holds it. The application catches it at start-up and exits.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// The conformance engine could not be initialized.
    /// </summary>
    public class EngineException : Exception
    {
        public EngineException(string message)
            : base(message)
        {
        }
    }
}
