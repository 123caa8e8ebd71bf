/*
 * Turns engine results into HTML or other text through XSL transforms. XMLResultsHelper writes the
 * current results to a time-stamped file in the working directory and to a temp file, and returns
 * file URIs for the temp file and the stylesheet. The Apply methods then load an XML file and a
 * stylesheet, pass in parameters, and return the transform output decoded as UTF-8. Every
 * transform enables the XSLT document() function with a default URL resolver, so stylesheets can
 * read other files, such as the second results file given to the merger transform.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Conformance;

namespace Intel.ConformanceApps.PVT
{
    class XSLHelper
    {
        /// <summary>
        /// Set only by the engine constructor; after the parameterless constructor it is null, so
        /// GetEngineResults and XMLResultsHelper need the engine constructor.
        /// </summary>
        ConformanceEngine m_engine;
        /// <summary>
        /// Name of the last results file written by XMLResultsHelper, relative to the working
        /// directory.
        /// </summary>
        public string xmlFilename;

        public XSLHelper()
        {
            using (Tracer t = new Tracer("XSLHelper"))
            {

            }
        }

        public XSLHelper(ConformanceEngine engine)
        {
            using (Tracer t = new Tracer("XSLHelper"))
            {
                m_engine = engine;
            }
        }

        /// <summary>
        /// Returns the results as a string in XML format
        /// </summary>
        public string GetEngineResults
        {
            get { return m_engine.Results; }
        }

        /// <summary>
        /// Writes the engine results to XML files and returns the URLs of the results and the transformation file.
        /// </summary>
        public bool XMLResultsHelper(ref string xmlFileUrl, ref string xslFileUrl, string xslFilename, ref string timeStamp)
        {
            using (Tracer t = new Tracer("XSLHelper"))
            {
                try
                {
                    string results = m_engine.Results;
                    if (string.IsNullOrEmpty(results))
                    {
                        Logger.Write("Frm_PvtTest.btn_showHtmlReport_Click: No XML results to report.", "XSLHelper", 1);
                        return false;
                    }
                    if (!File.Exists(xslFilename))
                    {
                        Logger.Write("", "XSLHelper", 1);
                        return false;
                    }


                    timeStamp = Utility.GenerateTimeStampForFilename();
                    string xmlFile = "xmlResults." + timeStamp + ".XML";
                    xmlFilename = xmlFile;
                    File.WriteAllText(xmlFile, results);
                    // GetTempFileName creates an empty .tmp file; the results go to a new path
                    // beside it with the .xml extension.
                    string tmpFile = Path.ChangeExtension(Path.GetTempFileName(), ".xml");
                    File.WriteAllText(tmpFile, results);

                    // A Uri built from an absolute path gives a file: URI, which the Apply methods
                    // can load.
                    Uri xmlUri = new Uri(tmpFile);
                    xmlFileUrl = xmlUri.ToString();

                    // GetFullPath resolves a relative stylesheet name against the working
                    // directory, because Uri needs an absolute path.
                    Uri xslFileUri = new Uri(Path.GetFullPath(xslFilename));
                    xslFileUrl = xslFileUri.ToString();
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Write("Exception occurred with setting up the XML: " + e.ToString(), "XSLHelper", 1);
                }
                return false;
            }
        }


        /// <summary>
        /// Opens an existing Xml document and applys the given transformation to theat file.
        /// </summary>
        /// <param name="sXmlPath">uri string of the document to open</param>
        /// <param name="sXslPath">uri string of the transformation (.xsl) to apply</param>
        public string ApplyXSLTransform(string sXmlPath, string sXslPath)
        {
            using (Tracer t = new Tracer("XSLHelper"))
            {
                string s = null;
                try
                {
                    // sXmlPath may be a file path or a URI, such as the file: URI from
                    // XMLResultsHelper.
                    XPathDocument xmlDoc = new XPathDocument(sXmlPath); //load our xml doc with results
                    XsltArgumentList xslArg = new XsltArgumentList(); //parameters are added here

                    //load the transformation file (.xsl)
                    XslCompiledTransform transform = new XslCompiledTransform();

                    XsltSettings xslSettings = new XsltSettings();     // we can enable Document() function by using the XsltSettings class
                    xslSettings.EnableDocumentFunction = true;

                    XmlUrlResolver xmlResolver = new XmlUrlResolver();
                    // The resolver also resolves the URIs of xsl:include, xsl:import and
                    // document() calls.
                    transform.Load(sXslPath, xslSettings, xmlResolver);

                    using (MemoryStream memStream = new MemoryStream())
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8))
                    {
                        string path = App.BasePath;
                        xslArg.AddParam("CurPath", "", path);
                        transform.Transform(xmlDoc, xslArg, xmlWriter);

                        s = Encoding.UTF8.GetString(memStream.ToArray()); //display the results.
                        return s.Replace("\n", "\r\n");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write("ApplyXSLTransform: XMLFile: " + sXmlPath + ", XSL Path: " + sXslPath, "XSLHelper", 1);
                    Logger.Write(ex.ToString(), "XSLHelper", 1);
                    Logger.Write(ex.StackTrace.ToString(), "XSLHelper", 1);
                    Logger.Write("", "XSLHelper", 1);
                    return s;
                }
            }
        }


        /// <summary>
        /// Same steps as ApplyXSLTransform, but also passes formName as FormLabel and leaves the
        /// line endings as the stylesheet wrote them.
        /// </summary>
        public string ApplyXSLTForForm(string sXmlPath, string sXslPath, string formName)
        {
            using (Tracer t = new Tracer("XSLHelper"))
            {
                string s = null;
                try
                {
                    XPathDocument xmlDoc = new XPathDocument(sXmlPath); //load our xml doc with results
                    XsltArgumentList xslArg = new XsltArgumentList(); //parameters are added here

                    //load the transformation file (.xsl)
                    XslCompiledTransform transform = new XslCompiledTransform();

                    XsltSettings xslSettings = new XsltSettings();     // we can enable Document() function by using the XsltSettings class
                    xslSettings.EnableDocumentFunction = true;

                    XmlUrlResolver xmlResolver = new XmlUrlResolver();
                    transform.Load(sXslPath, xslSettings, xmlResolver);

                    using (MemoryStream memStream = new MemoryStream())
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8))
                    {
                        string path = App.BasePath;
                        xslArg.AddParam("CurPath", "", path);
                        xslArg.AddParam("FormLabel", "", formName);
                        transform.Transform(xmlDoc, xslArg, xmlWriter);

                        s = Encoding.UTF8.GetString(memStream.ToArray()); //display the results.
                        return s;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write("ApplyXSLTransform: XMLFile: " + sXmlPath + ", XSL Path: " + sXslPath, "XSLHelper", 1);
                    Logger.Write(ex.ToString(), "XSLHelper", 1);
                    Logger.Write(ex.StackTrace.ToString(), "XSLHelper", 1);
                    Logger.Write("", "XSLHelper", 1);
                    return s;
                }
            }
        }

        /// <summary>
        /// Transforms the first results file, passing its path as ipt32 and, only when it exists,
        /// the second path as ipt64, so the stylesheet can read both through document(); unlike the
        /// other two methods it passes no CurPath and returns null on failure without logging.
        /// </summary>
        public string ApplyXSLMergerTransform(string xmlPath1, string xmlPath2, string sXslPath)
        {
            using (Tracer t = new Tracer("XSLHelper"))
            {
                string s = null;
                try
                {
                    XPathDocument xmlDoc = new XPathDocument(xmlPath1); //load our xml doc with results
                    XsltArgumentList xslArg = new XsltArgumentList(); //parameters are added here

                    //load the transformation file (.xsl)
                    XslCompiledTransform transform = new XslCompiledTransform();

                    XsltSettings xslSettings = new XsltSettings();     // we can enable Document() function by using the XsltSettings class
                    xslSettings.EnableDocumentFunction = true;

                    XmlUrlResolver xmlResolver = new XmlUrlResolver();
                    transform.Load(sXslPath, xslSettings, xmlResolver);

                    using (MemoryStream memStream = new MemoryStream())
                    using (XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8))
                    {
                        xslArg.AddParam("ipt32", "", xmlPath1);
                        // A null or missing second file just leaves out ipt64, so that parameter
                        // is not set for the stylesheet.
                        if (xmlPath2 != null && File.Exists(xmlPath2))
                        {
                            xslArg.AddParam("ipt64", "", xmlPath2);
                        }
                        transform.Transform(xmlDoc, xslArg, xmlWriter);

                        s = Encoding.UTF8.GetString(memStream.ToArray()); //display the results.
                        return s;
                    }
                }
                catch (Exception)
                {
                    return s;
                }
            }
        }
    }
}
