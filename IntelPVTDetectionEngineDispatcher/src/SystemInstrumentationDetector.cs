/*
 * Answers the paths of the detection assembly's [Pvt] properties. A path is the literal string of
 * a PvtAttribute (case counts): /OS/OSName is read from the property tagged "/OS/OSName" on the
 * class's singleton, which the class gives through "public static <Class> Instance". A class
 * without such an Instance answers none of its paths (a DetectionException).
 *
 * A property tagged Countable holds a collection of objects that carry [Pvt] paths of their own,
 * relative to the element (/testUlong, /Model):
 *   <path>/Count             the number of elements, unless a property is tagged with that path
 *   <path>[i]/<relative>     the element's own path, which may be Countable in turn:
 *                            /Test/InstanceArray[1]/InstanceArray[2]/testUlong
 * A getter that reads the class's Parameter property takes the argument in brackets:
 *   <path>(arg)              sets Parameter to arg, then reads the property
 * An unknown path, an index out of range or /Count on something that is not a Countable
 * collection is a DetectionException. A getter that throws gives a TargetInvocationException
 * whose InnerException is what the getter threw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Detects the values of the detection library's [Pvt] paths.
    /// </summary>
    public class SystemInstrumentationDetector : PvtDetector
    {
        private const string THIS_MODULE = "SystemInstrumentationDetector";
        private const string COUNT = "/Count";

        /// <summary>
        /// Characters that may follow a [Pvt] path inside a longer path: "/Count", "[i]", "(arg)".
        /// </summary>
        private static readonly char[] Separators = { '/', '[', '(' };

        /// <summary>
        /// The [Pvt] properties of every class of the detection assembly, by path.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, PropertyInfo>> _pathsByType =
            new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Every [Pvt] path of the detection assembly. A path tagged twice (/BIOS/Type17/Present)
        /// keeps the first property found.
        /// </summary>
        private readonly Dictionary<string, PropertyInfo> _paths = new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// Collects the [Pvt] properties of the detection assembly; internal classes count too.
        /// </summary>
        public SystemInstrumentationDetector()
        {
            using (new Tracer(THIS_MODULE))
            {
                foreach (Type type in typeof(PvtAttribute).Assembly.GetTypes())
                {
                    var paths = new Dictionary<string, PropertyInfo>();
                    foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        PvtAttribute pvt = GetPvt(property);
                        if (pvt != null && !paths.ContainsKey(pvt.Path))
                        {
                            paths.Add(pvt.Path, property);
                            if (!_paths.ContainsKey(pvt.Path))
                            {
                                _paths.Add(pvt.Path, property);
                            }
                        }
                    }
                    _pathsByType.Add(type, paths);
                }
            }
        }

        /// <summary>
        /// Claims a path that is a [Pvt] path, or one followed by /…, […] or (…).
        /// </summary>
        public override bool ClaimsPath(string path)
        {
            PropertyInfo property;
            string rest;
            return FindProperty(_paths, path, out property, out rest);
        }

        /// <summary>
        /// Reads the value at a path from the singleton of the class that declares it.
        /// </summary>
        protected override object DetectValue(string path)
        {
            using (new Tracer(THIS_MODULE))
            {
                PropertyInfo property;
                string rest;
                if (!FindProperty(_paths, path, out property, out rest))
                {
                    throw Error("No [Pvt] property has the path " + path);
                }

                Type type = property.ReflectedType;
                PropertyInfo instance = type.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                if (instance == null || !type.IsAssignableFrom(instance.PropertyType))
                {
                    throw Error("The class " + type.Name + " of the path " + path + " has no static Instance of its own type.");
                }

                return Resolve(instance.GetValue(null, null), property, rest, path);
            }
        }

        /// <summary>
        /// Reads a property of an object and follows what is left of the path.
        /// </summary>
        /// <param name="target">Object that has the property.</param>
        /// <param name="property">[Pvt] property that the path starts with.</param>
        /// <param name="rest">What follows the property's path: "", "/Count", "[i]…" or "(arg)".</param>
        /// <param name="path">The whole path, for messages.</param>
        private object Resolve(object target, PropertyInfo property, string rest, string path)
        {
            if (rest.Length == 0)
            {
                return property.GetValue(target, null);
            }

            if (rest[0] == '(' && rest.EndsWith(")", StringComparison.Ordinal))
            {
                // The getter reads its argument from the object's Parameter, which is shared by
                // everyone who reads the singleton.
                PropertyInfo parameter = target.GetType().GetProperty("Parameter", BindingFlags.Public | BindingFlags.Instance);
                if (parameter == null)
                {
                    throw Error("The path " + path + " passes an argument, but " + target.GetType().Name + " has no Parameter.");
                }
                parameter.SetValue(target, rest.Substring(1, rest.Length - 2), null);
                return property.GetValue(target, null);
            }

            if (rest != COUNT && rest[0] != '[')
            {
                throw Error("No [Pvt] property has the path " + path);
            }

            IList list = property.GetValue(target, null) as IList;
            if (!GetPvt(property).Countable || list == null)
            {
                throw Error("The path " + path + " asks for an element or count of " + property.Name + ", which is not a Countable collection.");
            }
            if (rest == COUNT)
            {
                return (ulong)list.Count;
            }

            int close = rest.IndexOf(']');
            int index;
            if (close < 0 || !int.TryParse(rest.Substring(1, close - 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                throw Error("The path " + path + " has a bad index.");
            }
            if (index >= list.Count)
            {
                throw Error("The index " + index + " of the path " + path + " is out of range; " + property.Name + " has " + list.Count + " elements.");
            }

            // The element answers the rest of the path from its own, relative [Pvt] paths.
            object element = list[index];
            string elementPath = rest.Substring(close + 1);
            if (elementPath.Length == 0)
            {
                return element;
            }
            Dictionary<string, PropertyInfo> elementPaths;
            PropertyInfo elementProperty;
            string elementRest;
            if (element == null || !_pathsByType.TryGetValue(element.GetType(), out elementPaths) ||
                !FindProperty(elementPaths, elementPath, out elementProperty, out elementRest))
            {
                throw Error("The element " + index + " of " + property.Name + " has no [Pvt] property with the path " + elementPath + " (" + path + ").");
            }
            return Resolve(element, elementProperty, elementRest, path);
        }

        /// <summary>
        /// Finds the longest [Pvt] path that is the whole path or is followed by /, [ or (.
        /// </summary>
        private static bool FindProperty(Dictionary<string, PropertyInfo> paths, string path, out PropertyInfo property, out string rest)
        {
            for (int end = path.Length; end > 0; end = path.LastIndexOfAny(Separators, end - 1))
            {
                if (paths.TryGetValue(path.Substring(0, end), out property))
                {
                    rest = path.Substring(end);
                    return true;
                }
            }

            property = null;
            rest = null;
            return false;
        }

        private static PvtAttribute GetPvt(PropertyInfo property)
        {
            return (PvtAttribute)Attribute.GetCustomAttribute(property, typeof(PvtAttribute), false);
        }

        /// <summary>
        /// Logs a lookup error and returns it as the exception to throw.
        /// </summary>
        private static DetectionException Error(string msg)
        {
            Logger.Write(msg, THIS_MODULE, (int)Loglevel.ERR);
            return new DetectionException(msg);
        }
    }   // class SystemInstrumentationDetector
}   // namespace Intel.PVT.DetectionEngineDispatcher
