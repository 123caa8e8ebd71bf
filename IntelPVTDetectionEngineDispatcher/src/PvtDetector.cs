/*
 * Base of the detectors that the dispatcher asks about paths. A detector says whether a path is
 * its own, and gives the raw value there; the base converts that value to the type the test
 * wants, in the invariant culture: the value itself when it already has the type, text for
 * string, a Version parsed from text, "0x" hex or plain text for ulong, and numeric widening
 * (an int count, a ushort register) for ulong and decimal. A value that does not convert, and a
 * null where a bool, ulong or decimal is wanted, is a DetectionException.
 */
using System;
using System.Globalization;
using Intel.PVT.Common.Exceptions;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// A source of values that answers the paths it claims.
    /// </summary>
    public abstract class PvtDetector
    {
        /// <summary>
        /// Tells whether this detector answers the path.
        /// </summary>
        /// <param name="path">Path asked for.</param>
        /// <returns>True if the path is this detector's.</returns>
        public abstract bool ClaimsPath(string path);

        /// <summary>
        /// Detects the value at a path and converts it to T.
        /// </summary>
        /// <param name="path">A path this detector claims.</param>
        /// <returns>The value converted to T.</returns>
        public T Detect<T>(string path)
        {
            return ConvertValue<T>(DetectValue(path), path);
        }

        /// <summary>
        /// Returns the value at a path as the source has it.
        /// </summary>
        /// <param name="path">A path this detector claims.</param>
        /// <returns>The raw value.</returns>
        protected abstract object DetectValue(string path);

        /// <summary>
        /// Converts a detected value to the type the caller asked for.
        /// </summary>
        private static T ConvertValue<T>(object value, string path)
        {
            if (value is T)
            {
                return (T)value;
            }
            if (value == null)
            {
                // string and Version may be null; BinaryTestOfString copes with a null.
                if (default(T) == null)
                {
                    return default(T);
                }
                throw new DetectionException("The path " + path + " gave no value; a " + typeof(T).Name + " was expected.");
            }

            try
            {
                string text = value as string;
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                if (typeof(T) == typeof(Version))
                {
                    return (T)(object)new Version(Convert.ToString(value, CultureInfo.InvariantCulture));
                }
                if (typeof(T) == typeof(ulong) && text != null && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    return (T)(object)Convert.ToUInt64(text.Substring(2), 16);
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                throw new DetectionException("The value " + value + " of the path " + path + " is not a " + typeof(T).Name + ".", e);
            }
        }
    }   // class PvtDetector
}   // namespace Intel.PVT.DetectionEngineDispatcher
