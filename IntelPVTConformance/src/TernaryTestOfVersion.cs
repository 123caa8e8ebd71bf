/*
 * Holds a version range test read from XML configuration: two required versions act as lower and
 * upper bound, and RANGE is the only operator allowed. The first bound arrives through the base
 * StrRequiredValue, which calls ParseRequiredValue; the second arrives through StrReqVal2. Both go
 * through TryParseVersion, which falls back to a wildcard parser in which "x" stands for
 * int.MaxValue in one field. Eval builds a TernaryTestResultOfVersion from this item and hands it
 * to the base EvalInner, which runs detection and then the result's range check; FormatVersion
 * turns the wildcard mapping back into "x" for reports.
 */
using System;
using System.ComponentModel;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Intel.PVT.Common;
using System.Xml.Serialization;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// The test value in this class is a run-time detected value; the value required for the test to pass
    /// is supplied as a configuration file item.  
    /// The test value in TernaryTestOfVersion is validated against a range of values via Op.
    /// </summary>
    public class TernaryTestOfVersion : TestItem
    {
        // remove redundant literal string -> use const string  [FxCop]
        private const string THIS_MODULE = "TernaryTestOfVersion";

        private TernaryOperator _op;
        private string _strReqVal2;

        /// <summary>
        /// Description attribute is provided in the XML configuration File
        /// </summary>
        [Description("Operation to be applied, only: RANGE")]
        [XmlAttribute(AttributeName = "Op")]
        public TernaryOperator Op
        {
            get { return _op; }
            set
            {
                // Only RANGE is accepted, so a configuration file naming any other operator fails
                // at load time with ArgumentException rather than during evaluation.
                if (value == TernaryOperator.RANGE)
                {
                    _op = value;
                }
                else
                {
                    throw new ArgumentException("TernaryTestOfVersion.Op error, " + value + ", is not a valid operator.");
                }
            }
        }
        
        /// <summary>
        /// Filled by ParseRequiredValue or by the constructor; the serialized form travels through
        /// the base StrRequiredValue instead.
        /// </summary>
        [XmlIgnore]
        public Version ReqVal1 { get; set; }

        private Version _reqVal2;

        private bool _reqVal2Pending;

        [XmlIgnore]
        public Version ReqVal2
        {
            get
            {
                if (_reqVal2Pending && ReqVal2Type == RequiredValueType.LITERAL)
                {
                    _reqVal2 = TryParseVersion(_strReqVal2);
                    _reqVal2Pending = false;
                }
                return _reqVal2;
            }
            set
            {
                _reqVal2 = value;
                _reqVal2Pending = false;
            }
        }

        /// <summary>
        /// Description attribute is provided in the XML configuration File
        /// </summary>
        [Description("Second comparator.")]
        [XmlAttribute(AttributeName = "ReqVal2")]
        public string StrReqVal2
        {
            get
            {
                return _strReqVal2;
            }

            // The raw text is stored before any check, so the getter returns the configuration
            // text even when the TOKEN branch throws. A literal is parsed when ReqVal2 is next
            // read, so ReqVal2Type may be set before or after it; for PATH ReqVal2 keeps whatever
            // it held before.
            set
            {
                _strReqVal2 = value;

                if (ReqVal2Type == RequiredValueType.TOKEN)
                {
                    throw new ConformanceEngineException("TOKENs not allowed in Version expressions.");
                }
                _reqVal2Pending = true;
            }

        }

        [XmlAttribute(AttributeName = "ReqValType2")]
        public RequiredValueType ReqVal2Type { get; set; }

        public TernaryTestOfVersion()
        {
        }

        /// <summary>
        /// Op is assigned through its property, so passing a non-RANGE operator throws here as
        /// well.
        /// </summary>
        public TernaryTestOfVersion(string name, string path, TernaryOperator op, Version val1, Version val2)
        {
            Name = name;
            Path = path;
            Op = op;
            ReqVal1 = val1;
            ReqVal2 = val2;
        }

        public override TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            Logger.Write("Name: " + Name + " Path: " + Path + " Op: " + Op + " ReqVal1: " + ReqVal1, THIS_MODULE, 4);

            var retVal = new TernaryTestResultOfVersion(this);

            // The cast holds because EvalInner returns the same result instance it was given.
            retVal = (TernaryTestResultOfVersion)EvalInner(retVal, stopOnFail, failReason);

            return retVal;
        }

        /// <summary>
        /// Called by TestItem.StrRequiredValue only when the value is a literal rather than a
        /// property path.
        /// </summary>
        protected override void ParseRequiredValue(string strVal)
        {
            ReqVal1 = TryParseVersion(strVal);
        }

        public static Version TryParseVersion(string strVal)
        {

            try
            {
                var nativeParse = new Version(strVal);
                return nativeParse;
            }
            catch (ArgumentException)
            {
                return MakeVersion(strVal);
            }
            catch (FormatException)
            {
                return MakeVersion(strVal);
            }
            catch (OverflowException)
            {
                return MakeVersion(strVal);
            }
        }

        private static Version MakeVersion(string strVal)
        {
            bool seenWildCard = false;
            var arTokens = strVal.Split('.');
            if (arTokens.Length < 4)
            {
                throw new ConformanceEngineException("TernaryTestOfVersion.Malformed wild-card version " + strVal);
            }
            // Exactly four dot-separated fields are checked. Once an "x" is seen, every later
            // field must also be "x": "1.x.x.x" is accepted, while "1.x.3.x" throws
            // ConformanceEngineException.
            for (int i = 0; i <= 3; i++)
            {
                if ((arTokens[i] == "x") && (seenWildCard == false))
                {
                    seenWildCard = true;
                }
                else
                {
                    if ((seenWildCard == true) && (arTokens[i] != "x"))
                    {
                        throw new ConformanceEngineException("TernaryTestOfVersion.Malformed wild-card version " + strVal);
                    }
                }
            }
            int nMajor = GetVersionInfo(arTokens[0]);
            int nMinor = GetVersionInfo(arTokens[1]);
            int nBuild = GetVersionInfo(arTokens[2]);
            int nRevision = GetVersionInfo(arTokens[3]);

            return new Version(nMajor, nMinor, nBuild, nRevision);
        }

        private static int GetVersionInfo(string strVersion)
        {
            try
            {
                // "x" maps to int.MaxValue, so a wildcard field compares above any concrete field;
                // "1.2.x.x" becomes Version(1,2,MaxValue,MaxValue), which is at least as large as
                // every 1.2.a.b.
                var nRetVal = strVersion.Equals("x") ? int.MaxValue : Convert.ToInt32(strVersion);
                return nRetVal;
            }
            catch (Exception)
            {
                throw new ConformanceEngineException("TernaryTestOfVersion.Unknown wild-card character " + strVersion);
            }
        }

        internal override string FormatRequiredValue()
        {
            return FormatVersion(ReqVal1);
        }

        public static string FormatVersion(Version v)
        {
            string maj = v.Major == int.MaxValue ? "x" : Convert.ToString(v.Major);
            string min = v.Minor == int.MaxValue ? "x" : Convert.ToString(v.Minor);
            string build = v.Build == int.MaxValue ? "x" : Convert.ToString(v.Build);
            string rev = v.Revision == int.MaxValue ? "x" : Convert.ToString(v.Revision);

            if (v.Build < 0)
            {
                return String.Format("{0}.{1}", maj, min);
            }
            if (v.Revision < 0)
            {
                return String.Format("{0}.{1}.{2}", maj, min, build);
            }
            return String.Format("{0}.{1}.{2}.{3}", maj, min, build, rev);
        }
    }
}
