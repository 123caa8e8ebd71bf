/*
 * Thrown by the application's user interface classes when they cannot get what a window shows,
 * such as the system information. The source file that raised it is kept as the exception's
 * Source.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// The user interface failed.
    /// </summary>
    public class BvtUiException : Exception
    {
        public BvtUiException(string message, string sourceFile)
            : base(message)
        {
            Source = sourceFile;
        }
    }
}
