/*
 * Thrown by a detector when the platform fails the check it makes: the value was read, and it is
 * wrong. A test item records such a failure as a failed test (not an error), with the message as
 * its fail message and the inner exception's message, if any, as its error message.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// The platform failed a check.
    /// </summary>
    public class TestFailureException : Exception
    {
        public TestFailureException(string message)
            : base(message)
        {
        }

        public TestFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
