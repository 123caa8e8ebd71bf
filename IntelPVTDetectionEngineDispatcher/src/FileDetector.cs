/*
 * Answers facts about a file under the data directory:
 *   /File/<file under the data directory>/Exists     true if the file is there (bool)
 *   /File/<file under the data directory>/Size       its length in bytes (ulong)
 *   /File/<file under the data directory>/Version    its file version text ("1.2.3.4"; none gives null)
 *   /File/<file under the data directory>/Content    its text
 * for example /File/Attachments/MM12.xml/Exists. The fact is the last segment of the path. Any
 * fact but Exists of a missing file, and an unknown fact, is a DetectionException.
 */
using System;
using System.Diagnostics;
using System.IO;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.DetectionEngineDispatcher
{
    /// <summary>
    /// Detects facts about files.
    /// </summary>
    public class FileDetector : PvtDetector
    {
        private const string THIS_MODULE = "FileDetector";
        private const string ROOT = "/File/";

        /// <summary>
        /// Directory the files are found under.
        /// </summary>
        private readonly string _dataDir;

        /// <summary>
        /// Answers file paths under a directory.
        /// </summary>
        /// <param name="uvtDataDir">Directory where data files will be found.</param>
        public FileDetector(string uvtDataDir)
        {
            _dataDir = uvtDataDir ?? string.Empty;
        }

        /// <summary>
        /// Claims the paths under /File/.
        /// </summary>
        public override bool ClaimsPath(string path)
        {
            return path.StartsWith(ROOT, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reads one fact about the path's file.
        /// </summary>
        protected override object DetectValue(string path)
        {
            using (new Tracer(THIS_MODULE))
            {
                int slash = path.LastIndexOf('/');
                if (slash < ROOT.Length)
                {
                    throw Error("The file path " + path + " does not name a file and a fact.");
                }
                string file = Path.Combine(_dataDir, path.Substring(ROOT.Length, slash - ROOT.Length));
                string fact = path.Substring(slash + 1);
                if (fact == "Exists")
                {
                    return File.Exists(file);
                }
                if (!File.Exists(file))
                {
                    throw Error("No file '" + file + "' for the path " + path);
                }
                switch (fact)
                {
                    case "Size":
                        return (ulong)new FileInfo(file).Length;
                    case "Version":
                        return FileVersionInfo.GetVersionInfo(file).FileVersion;
                    case "Content":
                        return File.ReadAllText(file);
                    default:
                        throw Error("Unknown file fact " + fact + " in the path " + path);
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
    }   // class FileDetector
}   // namespace Intel.PVT.DetectionEngineDispatcher
