/*
 * Builds a merged copy of a configuration file by reading it line by line and copying each line
 * outside comment blocks to tmpConfig.xml in a given folder. Each one-line Include element is
 * replaced by the body of the named RuleSection from the file it refers to. Each included file's
 * signature is checked first; a failed check only clears the engine's ValidSignature flag and logs
 * it, and merging goes on. All matching is done on text, finding tags by substring, so an Include
 * element must fit on one line.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.IO;
using System.Windows.Markup;
using System.Windows;
using Intel.PVT.Conformance;
using System.Xml.Linq;
using Intel.PVT.Common;
using System.ServiceProcess;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Xml;
using Intel.Cryptography;
using System.Security.Principal;
using System.Security;
using System.Security.Cryptography;

namespace Intel.ConformanceApps.PVT
{
    public class PreProcessConfigFile
    {
        private readonly ConformanceEngine _engine;
        private readonly string _configFile;
        private readonly string _configFileDirectory;
        private readonly string _tempFileDirectory;

        /// <summary>
        /// Tags are matched by substring, so these prefixes also match longer element names that
        /// start with them.
        /// </summary>
        private const string INCLUDE_START_TAG = "<Include";
        private const string RULE_SECTION_START_TAG = "<RuleSection";
        private const string RULE_SECTION_END_TAG = "</RuleSection>";
        private const string COMMENT_SECTION_START_TAG = "<!--";
        private const string COMMENT_SECTION_END_TAG = "-->";

        /// <summary>
        /// Name of the merged output; TestWorker reads it back from the same folder once
        /// ParseConfigFile has returned.
        /// </summary>
        public const string TMP_MERGED_CONFIG_FILE = "tmpConfig.xml";
        public PreProcessConfigFile(string configFilename, ConformanceEngine engine, string tmpFileDirectoryName)
        {
            _configFile = configFilename;
            _engine = engine;
            _tempFileDirectory = tmpFileDirectoryName;
            // Included files are found relative to the main file's folder.
            _configFileDirectory = Path.GetDirectoryName(_configFile);
        }

        /*To load one config file we need to:
        * Check validity
        * Read all include files and put it in right place
        * Handle comments 
        */
        public void ParseConfigFile()
        {
            using (StreamReader configFileReader = new StreamReader(_configFile))
            {
                StreamWriter toFile = new StreamWriter(Path.Combine(_tempFileDirectory, TMP_MERGED_CONFIG_FILE));
                string fromFile = string.Empty;
                string includeSection = string.Empty;
                // True while inside a multi-line comment; every line seen then is dropped,
                // including Include lines.
                bool commentsExist = false;

                try
                {
                    string line;
                    while ((line = configFileReader.ReadLine()) != null)
                    {
                        if (line.Contains(INCLUDE_START_TAG) && !line.Contains(COMMENT_SECTION_START_TAG) && !commentsExist)
                        {
                            // Parses the whole line as one element; the first attribute gives the
                            // file path and the second the section name, taken by position, so
                            // attribute order matters and attribute names do not.
                            XElement eline = XElement.Parse(line);
                            fromFile = Path.Combine(_configFileDirectory,
                                eline.Attributes().ElementAt(0).Value);
                            includeSection = eline.Attributes().ElementAt(1).Value;
                            CheckSignature(fromFile);
                            IncludeSection(toFile, fromFile, includeSection);

                        }
                        else if (line.Contains(COMMENT_SECTION_START_TAG) && !commentsExist && !line.Contains(COMMENT_SECTION_END_TAG))
                        {
                            commentsExist = true;
                        }
                        else if (line.Contains(COMMENT_SECTION_END_TAG) && commentsExist && !line.Contains(COMMENT_SECTION_START_TAG))
                        {
                            commentsExist = false;
                        }
                        else if (!commentsExist)
                        {
                            toFile.WriteLine(line);
                        }

                    }
                    configFileReader.Close();
                    toFile.Close();
                }
                catch (Exception e)
                {
                    configFileReader.Close();
                    toFile.Close();
                    // Adds the include file and section being handled to the message; both are
                    // empty when the failure happened before the first Include.
                    throw new Exception(String.Format("File={0}, RuleSection={1}\n", Path.GetFileName(fromFile), includeSection) + e.Message);
                }
            }
        }

        /// <summary>
        /// Looks in the include file for a RuleSection start line with no comment marker and no
        /// "xmlns", and compares its section name, trimmed and case-insensitive, with the requested
        /// one. On a match it copies the following lines up to the first line holding
        /// &lt;/RuleSection&gt;, so neither the start nor the end tag line is copied.
        /// </summary>
        private void IncludeSection(StreamWriter toFile, string includeFilename, string includeSection)
        {
            StreamReader includeFileReader = new StreamReader(includeFilename);
            try
            {
                string line;
                while ((line = includeFileReader.ReadLine()) != null)
                {
                    if (line.Contains(RULE_SECTION_START_TAG) && !line.Contains(COMMENT_SECTION_START_TAG) && !line.ToLower().Contains("xmlns"))
                    {
                        string[] splitString = { "=", ">" };
                        // For the line <RuleSection Name="Core">, splitting on "=" and ">" gives
                        // "<RuleSection Name", "\"Core\"" and "", so item 1 with its quotes
                        // removed is Core.
                        string sectionToInclude = line.Split(splitString, StringSplitOptions.None)[1].Replace("\"", "");
                        if (sectionToInclude.TrimStart().TrimEnd().Equals(includeSection.TrimStart().TrimEnd(),
                            StringComparison.InvariantCultureIgnoreCase))
                        {
                            while ((line = includeFileReader.ReadLine()) != null)
                            {
                                if (line.Contains(RULE_SECTION_END_TAG))
                                    break;
                                toFile.WriteLine(line);
                            }
                            includeFileReader.Close();
                            return;
                        }
                    }
                }
                // Reached when no section matched; the catch below adds a second message around
                // this one.
                throw new Exception("Cannot find include section: " + includeSection + " in file: " + Path.GetFileName(includeFilename));
            }
            catch (Exception e)
            {
                includeFileReader.Close();
                throw new Exception("Error including config file: " + Path.GetFileName(includeFilename) + " " + e.Message);
            }
        }

        /// <summary>
        /// It only logs and clears the flag on failure and never sets it to true, so a valid
        /// include cannot undo an earlier failure.
        /// </summary>
        private void CheckSignature(string filename)
        {
            using (XmlReader reader = XmlReader.Create(filename))
            {
                DOPDSignedXml signedXml = new DOPDSignedXml(reader);
                if (!signedXml.Verify())
                {
                    _engine.ValidSignature = false;
                    Logger.Write("Include configuration file does not have a valid signature: "
                        + Path.GetFileName(filename));
                }
            }
        }
    }
}
