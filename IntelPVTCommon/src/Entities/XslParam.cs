/*
 * One parameter passed to an XSLT stylesheet by XslUtils.ApplyXslTransform: the stylesheet reads
 * it as <xsl:param name="Name"/>, for example CurPath or FormName.
 */
namespace Intel.PVT.Common.Entities
{
    public class XslParam
    {
        public XslParam(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The parameter's name in the stylesheet (no namespace).
        /// </summary>
        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
