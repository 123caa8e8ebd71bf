/*
 * Applies an XSLT stylesheet to an XML file or to a Serializeable object and writes the output to
 * a file, for example a form or a system fingerprint rendered as HTML. The stylesheet may use the
 * document() function, and its parameters come from a list of XslParam. The output file is
 * overwritten; its FileInfo is returned. Errors in loading or transforming are thrown to the
 * caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using Intel.PVT.Common.Entities;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Common
{
    public static class XslUtils
    {
        private const string THIS_MODULE = "XslUtils";

        /// <summary>
        /// Transforms an XML file with the stylesheet at xslPath into outputPath.
        /// </summary>
        public static FileInfo ApplyXslTransform(FileInfo xmlFile, string outputPath, string xslPath,
                                                 List<XslParam> xslParams = null)
        {
            using (new Tracer(THIS_MODULE))
            {
                using (XmlReader input = XmlReader.Create(xmlFile.FullName))
                {
                    return Transform(input, outputPath, xslPath, xslParams);
                }
            }
        }

        /// <summary>
        /// Serializes an object and transforms that XML with the stylesheet at xslPath into
        /// outputPath.
        /// </summary>
        public static FileInfo ApplyXslTransform(Serializeable source, string outputPath, string xslPath,
                                                 List<XslParam> xslParams = null)
        {
            using (new Tracer(THIS_MODULE))
            {
                using (var text = new StringReader(Serializeable.Serialize(source)))
                using (XmlReader input = XmlReader.Create(text))
                {
                    return Transform(input, outputPath, xslPath, xslParams);
                }
            }
        }

        private static FileInfo Transform(XmlReader input, string outputPath, string xslPath, List<XslParam> xslParams)
        {
            var transform = new XslCompiledTransform();
            transform.Load(xslPath, new XsltSettings { EnableDocumentFunction = true }, new XmlUrlResolver());

            var arguments = new XsltArgumentList();
            if (xslParams != null)
            {
                foreach (XslParam param in xslParams)
                {
                    arguments.AddParam(param.Name, string.Empty, param.Value);
                }
            }

            using (XmlWriter output = XmlWriter.Create(outputPath, transform.OutputSettings))
            {
                transform.Transform(input, arguments, output);
            }
            return new FileInfo(outputPath);
        }
    }
}
