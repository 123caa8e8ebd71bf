/*
 * Marks a property as a reportable value by giving it a path such as /OS/OSName and a description.
 * AttributeUsage allows at most one per property and does not pass it on to overriding properties.
 * The one-argument constructor is obsolete with only a warning and fills the description with "No
 * Description".
 */
namespace Intel.PVT.Detection
{
    using System;

    /// <summary>
    /// Attribute used to denote if a property returns data that can be used in a report.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class PvtAttribute : Attribute
    {
        /// <summary>
        /// Gets the path for the property having this attribute
        /// </summary>
        public string Path { get; private set; }
        /// <summary>
        /// Gets the description for the corresponding property.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating if this is a countable value.
        /// </summary>
        public bool Countable { get; set; }

        /// <summary>
        /// Constructs a new instance of this attribute class.
        /// </summary>
        /// <param name="path">Path of the associated property.</param>
        [Obsolete("PvtAttributes should now include a description.  Use the other constructor.", false)]
        public PvtAttribute(string path): this(path, "No Description") { }
        /// <summary>
        /// Constructs a new instance of this attribute class with a provided description.
        /// </summary>
        /// <param name="path">Path of the associated property.</param>
        /// <param name="description">String value that describes the purpose of the method.</param>
        public PvtAttribute(string path, string description)
        {
            // Countable starts false. A usage opts in with the named argument Countable = true,
            // while Path and Description can be set only through this constructor.
            Countable = false;

            Path = path;
            Description = description;
        }   // constructor
    }  // class PvtAttribute
}   // namespace Intel.PVT.Detection
