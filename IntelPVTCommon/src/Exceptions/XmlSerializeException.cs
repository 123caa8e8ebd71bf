/*
 * Thrown by the platform data serializer when it is given a null reader, writer or type. The
 * module that raised it is kept as the exception's Source.
 */
using System;

namespace Intel.PVT.Common.Exceptions
{
    /// <summary>
    /// Platform data could not be serialized or deserialized.
    /// </summary>
    public class XmlSerializeException : Exception
    {
        public XmlSerializeException(string message, string module)
            : base(message)
        {
            Source = module;
        }
    }
}
