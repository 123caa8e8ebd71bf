/*
 * Thrown when the user cancels the test run from an alert; the engine catches it and stops
 * running tests. The module that raised it is kept as the exception's Source.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// The user canceled further testing.
    /// </summary>
    public class UserCanceledException : Exception
    {
        public UserCanceledException(string message, string module)
            : base(message)
        {
            Source = module;
        }
    }
}
