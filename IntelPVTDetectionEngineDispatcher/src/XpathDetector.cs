/*
 * Answers values read from XML files under the data directory (result files of other tools, such
 * as the MobileMark MM12.xml and MM14.xml under Attachments) by an XPath expression:
 *   /Xpath/<file under the data directory>#<XPath expression>
 * for example /Xpath/Attachments/MM12.xml#count(/mm12:results/mm12:data). The expression may use
 * the prefixes that the file's document element declares, and the prefix made of the file name
 * without its extension, in lower case, for the document element's default namespace (mm12 for
 * MM12.xml), as OS.cs names it. The value is the expression's result: a number, a boolean, a
 * string, or for a node set the text of its first node. A missing file, an unreadable file or
 * expression, and a node set that selects nothing are DetectionExceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Detects values in XML files by XPath.
    /// </summary>
    public class XpathDetector : PvtDetector
    {
        private const string THIS_MODULE = "XpathDetector";
        private const string ROOT = "/Xpath/";

        /// <summary>
        /// Directory the files are found under.
        /// </summary>
        private readonly string _dataDir;

        /// <summary>
        /// Answers XPath paths on files under a directory.
        /// </summary>
        /// <param name="uvtDataDir">Directory where data files will be found.</param>
        public XpathDetector(string uvtDataDir)
        {
            _dataDir = uvtDataDir ?? string.Empty;
        }

        /// <summary>
        /// Claims the paths under /Xpath/.
        /// </summary>
        public override bool ClaimsPath(string path)
        {
            return path.StartsWith(ROOT, StringComparison.Ordinal);
        }

        /// <summary>
        /// Evaluates the path's expression on its file.
        /// </summary>
        protected override object DetectValue(string path)
        {
            using (new Tracer(THIS_MODULE))
            {
                int hash = path.IndexOf('#');
                if (hash < 0)
                {
                    throw Error("The XPath path " + path + " has no '#' between the file and the expression.");
                }
                string file = Path.Combine(_dataDir, path.Substring(ROOT.Length, hash - ROOT.Length));
                if (!File.Exists(file))
                {
                    throw Error("No file '" + file + "' for the path " + path);
                }

                try
                {
                    XPathNavigator nav = new XPathDocument(file).CreateNavigator();
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);
                    nav.MoveToFirstChild();
                    foreach (KeyValuePair<string, string> ns in nav.GetNamespacesInScope(XmlNamespaceScope.Local))
                    {
                        nsmgr.AddNamespace(ns.Key.Length == 0 ? Path.GetFileNameWithoutExtension(file).ToLowerInvariant() : ns.Key, ns.Value);
                    }

                    object value = nav.Evaluate(path.Substring(hash + 1), nsmgr);
                    XPathNodeIterator nodes = value as XPathNodeIterator;
                    if (nodes == null)
                    {
                        return value;
                    }
                    if (!nodes.MoveNext())
                    {
                        throw Error("The expression of the path " + path + " selects nothing.");
                    }
                    return nodes.Current.Value;
                }
                catch (Exception e) when (e is IOException || e is XmlException || e is XPathException)
                {
                    throw Error("The path " + path + " cannot be read: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Logs an error and returns it as the exception to throw.
        /// </summary>
        private static DetectionException Error(string msg)
        {
            Logger.Write(msg, THIS_MODULE, (int)Loglevel.ERR);
            return new DetectionException(msg);
        }
    }   // class XpathDetector
}   // namespace Intel.PVT.DetectionEngineDispatcher
