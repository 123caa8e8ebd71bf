/*
 * Base for the typed result of one test item: it holds detected and required values of type T, the
 * error, completion and fail flags that EvalInner sets, and the paths and messages written to the
 * report. The constructor copies Path, display and message settings from the test item. Subclasses
 * supply EvaluateDetectionResults and the string views of their values, since the typed values are
 * not serialized. The static Make overloads map each binary test type to its matching result
 * class.
 */
using System;
using System.Xml.Serialization;
using Intel.PVT.Common;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Class TestItemResult provides a data structure to manage data that describes
    /// the result of evaluating one test item during ConformanceEngine operation.
    /// </summary>
    public abstract class TestItemResult<T> : TestTermResult, IPathableResult
    {
        [XmlAttribute(AttributeName = "RegExFriendlyString")]
        public string RegExFriendlyString { get; set; }

        [XmlAttribute(AttributeName = "TestError")]
        public bool TestError { get; set; }

        [XmlAttribute(AttributeName = "TestRunComplete")]
        public bool TestRunComplete { get; set; }

        [XmlAttribute(AttributeName = "Path")]
        public string Path { get; set; }

        [XmlAttribute(AttributeName = "Path2")]
        public string RequiredValuePath { get; set; }

        [XmlAttribute(AttributeName = "DisplayOnError")]
        public string DisplayOnError { get; set; }

        [XmlAttribute(AttributeName = "ErrorMessage")]
        public string ErrorMessage { get; set; }

        [XmlAttribute(AttributeName = "FailMessage")]
        public string FailMessage { get; set; }

        [XmlIgnore]
        public T RequiredVal { get; set; }

        [XmlIgnore]
        public T DetectedVal { get; set; }


        /// <summary>
        /// Derived test items override this method to refine the algorithms which evaluate detection. 
        /// For example, TernaryTestOfUint64 and TernaryTestOfVersion (etc.) override this function. Other, test types can
        /// follow this pattern, when a type is introduced that does not have a prebuilt evaluation method. Most
        /// test  types are handled properly by this  default function, most notably, single-operand
        /// types work with this default.  Simple comparsion (equality or ranges) also work with this default.
        /// </summary>
        /// <returns></returns>
        public abstract bool EvaluateDetectionResults();


        /// <summary>
        /// Overload resolution on the test's static type picks the matching result class; ternary
        /// results are built directly by their tests' Eval methods.
        /// </summary>
        public static TestItemResult<UInt64> Make(BinaryTestOfUInt64 tst)
        {
            return new BinaryTestResultOfUInt64(tst);
        }

        public static TestItemResult<Boolean> Make(BinaryTestOfBoolean tst)
        {
            return new BinaryTestResultOfBoolean(tst); 
        }

        public static TestItemResult<string> Make(BinaryTestOfString tst)
        {
            return new BinaryTestResultOfString(tst);
        }

        public static TestItemResult<decimal> Make(BinaryTestOfDecimal tst)
        {
            return new BinaryTestResultOfDecimal(tst);
        }

        internal TestItemResult()
        {
        }

        /// <summary>
        /// Notice that the ConformanceEngine is the only client (assumed) of this version of the constructor.
        /// </summary>
        /// <param name="tst"></param>
        internal TestItemResult(TestItem tst)
            : base(tst)
        {
            // Reading tst.Path goes through its getter, so a relative path is stored here already
            // resolved against BasePath.
            Path = tst.Path;
            DisplayInReport = tst.DisplayInReport;
            RegExFriendlyString = tst.RegExFriendlyString;
            FailMessage = tst.FailMessage;
        }
    }
}
