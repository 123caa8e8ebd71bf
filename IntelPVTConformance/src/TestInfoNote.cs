/*
 * Serializable note read from configuration: a text element plus a DisplayWhen attribute that
 * tells report code whether to include it always, only on failure or only on a pass. The class
 * holds data only and applies no criterion itself.
 */
using System.ComponentModel;
using Intel.PVT.Common;
using System.Xml.Serialization;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Information notes can be added and associated with test items or test groups. These notes are
    /// XML data elements in a configuration file that are not interpreted by the test system. However, they are
    /// used to supply additional test information in the test report when appropriate data criteria are met.
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "TestInfoNote")]  // Name clash between infoNote and TestItemResult
    public class TestInfoNote : Serializeable
    {
        /// <summary>
        /// DISPLAY_ALWAYS is 0, the enum default, so a note whose XML omits DisplayWhen is treated
        /// as always shown.
        /// </summary>
        public enum DisplayCriteria
        {
            DISPLAY_ALWAYS = 0,
            DISPLAY_ON_FAIL,
            DISPLAY_ON_PASS,
            ALWAYS_DISPLAY = DISPLAY_ALWAYS     // TestTermsAndResults.cs's spelling
        };

        /// <summary>
        /// The DisplayWhen attribute is provided in the XML Config File.
        /// </summary>
        [Description("When the Info note is included in a report.")]
        [XmlAttribute]
        public DisplayCriteria DisplayWhen { get; set; }

        /// <summary>
        /// The Text attribute is provided in the XML Config File.
        /// </summary>
        [Description("Textual contents of the Info note.")]
        [XmlElement]
        public string Text { get; set; }


        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the note before it fills the
        /// attribute and the element.
        /// </summary>
        public TestInfoNote()
        {
        }

        public TestInfoNote(string txt, DisplayCriteria when)
        {
            DisplayWhen = when;
            Text = txt;
        }
    }
}
