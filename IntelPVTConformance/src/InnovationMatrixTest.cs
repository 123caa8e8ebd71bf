/*
 * Scores named feature vectors against point limits and passes the test when the total meets a
 * required value under a comparison operator. Eval groups the incoming vectors by name and keeps
 * the passing ones, adding placeholders when a group has no usable result. It then parses three
 * semicolon-separated settings: per-vector caps (MaxPoints), groups whose score is their best
 * entry (SelectSingleValue), and parent vectors whose children's points roll up into them
 * (ParentChild). GetTotalPoints sums capped points per group and records raw totals. The result
 * then gets renamed rows, a cap table and a pass or fail judgment from
 * SetTestPassAndResultAchieved. The total is compared untruncated, and only a truncated copy is
 * used for display.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Intel.PVT.Common;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// Conformance test type for Innovation Matrix tests
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "InnovationMatrixTest")]
    public class InnovationMatrixTest : BinaryTestItem
    {
        private const string THIS_MODULE = "InnovationMatrixTest";
        /// <summary>
        /// Used when any vector group ends up with no assignable points, or when there are no
        /// vectors at all.
        /// </summary>
        private const string FAIL_MESSAGE_STRING = "Points for one or more vectors could not be determined due to incomplete form data, incomplete test results, or not meeting vector's minimum requirement.";
        private const string PASSING_RESULT_MSG = "Pass";
        private const string FAILING_RESULT_MSG = "Fail";

        /// <summary>
        /// The vectors to score. The parameterless constructor takes them from TestSpec.Vectors,
        /// and the other constructor uses the supplied list. Eval reads them and never replaces
        /// this list.
        /// </summary>
        private readonly List<TestTermVector> _allVectors;
        private const string OPERATOR_MAX = "max";

        /// <summary>
        /// The required total, filled by ParseRequiredValue and written back by
        /// FormatRequiredValue. It is not serialized as its own attribute.
        /// </summary>
        [XmlIgnore]
        public decimal ReqVal { get; set; }

        /// <summary>
        /// Caps in the form "name,max;name,max", for example "A,5;B,3". A name listed here also
        /// counts as having points even when none of its vectors passed.
        /// </summary>
        [XmlAttribute(AttributeName = "MaxPoints")]
        public string MaxPoints { get; set; }

        /// <summary>
        /// Groups scored by a single value, in the form "name,op;..."; only the op "max", in any
        /// case, gives a group points in GetTotalPoints.
        /// </summary>
        [XmlAttribute(AttributeName = "SelectSingleValue")]
        public string SelectSingleValue { get; set; }

        /// <summary>
        /// Parent and child groups in the form "parent,child1,child2;...". The children's capped
        /// points are added to the parent's score, not counted on their own.
        /// </summary>
        [XmlAttribute(AttributeName = "ParentChild")]
        public string ParentChild { get; set; }

        /// <summary>
        /// Also copied into the static TestTermVector.DisplayPrecision during Eval, so it affects
        /// every vector formatted afterwards, not only this test's.
        /// </summary>
        [XmlAttribute(AttributeName = "DisplayPrecision")]
        public uint DisplayPrecision { get; set; }

        /// <summary>
        /// Instantiates an InnovationMatrix for deserialization purposes
        /// </summary>
        public InnovationMatrixTest()
        {
            //is deserialized
            DisplayInReport = true;
            _allVectors = TestSpec.Vectors;
        }

        /// <summary>
        /// Instantiates an Innovation Matrix test for testing purposes
        /// </summary>
        /// <param name="vectors"></param>
        public InnovationMatrixTest(List<TestTermVector> vectors)
        {
            _allVectors = vectors;
        }

        protected override void ParseRequiredValue(string strVal)
        {
            // decimal.Parse uses the invariant culture and throws FormatException on a non-numeric
            // required value.
            ReqVal = decimal.Parse(strVal, CultureInfo.InvariantCulture);
        }

        override internal string FormatRequiredValue()
        {
            return ReqVal.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Check if the binary operator is a valid value
        /// </summary>
        /// <param name="op">The value to be checked</param>
        /// <returns></returns>
        public override bool IsOperatorValid(BinaryOperator op)
        {
            bool retVal = false;
            switch (op)
            {
                case BinaryOperator.LT:
                case BinaryOperator.LE:
                case BinaryOperator.EQ:
                case BinaryOperator.NE:
                case BinaryOperator.GT:
                case BinaryOperator.GE:

                    // All six comparison operators are accepted, and each has a matching branch in
                    // SetTestPassAndResultAchieved; any other operator is rejected here.
                    retVal = true;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Evaluate the Innovation Matrix test
        /// </summary>
        /// <param name="stopOnFail"></param>
        /// <param name="failReason"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public override TestTermResult Eval(bool stopOnFail, string failReason, TestAction action)
        {
            using (new Tracer(THIS_MODULE))
            {
                Logger.Write(string.Format("Name: {0},  Op: {1}, stopOnFail: {2}, failReason: {3}",
                    Name, Op, stopOnFail, failReason), THIS_MODULE, 4);

                LogAllVectorsBeforeProcessing();

                var retVal = new InnovationMatrixTestResult(this) { DisplayPrecision = DisplayPrecision, RequiredValue = ReqVal };

                // The three settings are reparsed on every Eval call, so changes to the string
                // properties take effect on the next evaluation.
                var maxDic = ParseMaxPoints();
                var svDic = ParseSelectSingleValue();
                var pcDic = ParseParentChild();

                TestTermVector.DisplayPrecision = DisplayPrecision;

                Logger.Write(string.Format("Innovation Matrix DisplayPrecision={0}", DisplayPrecision), THIS_MODULE, 3);

                // Groups by exact, case-sensitive Name; vectors that share a name are scored as
                // one group.
                var vectorsGroupedByName = GetVectorsGroupedByName(_allVectors);

                bool allVectorsHavePoints = true;

                foreach (var entry in vectorsGroupedByName)
                {
                    var passingVectors = entry.Value.FindAll(p => p.TestPass);
                    // A capped group never blocks the total. With no passing vectors it gets a
                    // zero-point "None" row; otherwise all its passing vectors are kept and
                    // summed.
                    if (maxDic.ContainsKey(entry.Key))
                    {
                        if (passingVectors.Count == 0)
                        {
                            retVal.Results.Add(new TestTermVector { Name = entry.Key, ResultsAchieved = "None", Points = "0", UntruncatedDetectedPoints = "0" });
                        }
                        else
                        {
                            retVal.Results.AddRange(passingVectors);
                        }
                        continue;
                    }
                    else if (passingVectors.Count == 0)
                    {
                        retVal.Results.Add(new TestTermVector { Name = entry.Key, ResultsAchieved = "None", Points = "", UntruncatedDetectedPoints = "" });
                        allVectorsHavePoints = false;
                    }
                    else if (passingVectors.Count == 1)
                    {
                        retVal.Results.Add(passingVectors[0]);
                    }
                    else if (svDic.ContainsKey(entry.Key))
                    {
                        retVal.Results.AddRange(passingVectors);
                    }
                    else
                    {
                        retVal.Results.Add(new TestTermVector { Name = entry.Key, ResultsAchieved = "Unable to assign points", Points = "", UntruncatedDetectedPoints = "" });
                        allVectorsHavePoints = false;
                    }
                }

                //All points have been gathered, now total them
                Dictionary<string, decimal> vectorTotals;
                // Totals are taken from retVal.Results, the rows chosen above, so placeholders
                // take part: "0" adds nothing and blank Points are skipped.
                var totalPoints = GetTotalPoints(retVal, maxDic, svDic, pcDic, out vectorTotals);

                //Calculate and associate max points to the total
                retVal.TotalPoints = new TestTermVector
                {
                    Name = "Total Points",
                    ResultsAchieved = allVectorsHavePoints ? PASSING_RESULT_MSG : FAILING_RESULT_MSG,
                    UntruncatedDetectedPoints = totalPoints.ToString(CultureInfo.InvariantCulture)
                };

                // Both strings are left empty when any group lacks points; the empty untruncated
                // value is what triggers the failure branch below.
                retVal.DetectedValue = allVectorsHavePoints ? NumHelper.Truncate(totalPoints, DisplayPrecision).ToString(CultureInfo.InvariantCulture) : "";
                retVal.UntruncatedDetectedValue = allVectorsHavePoints ? totalPoints.ToString(CultureInfo.InvariantCulture) : "";

                //Check for duplicate vectors in the required 
                //and select single value sections and add a numeric suffix
                // The rows are copies, so the suffix leaves the terms' own vectors, which a later
                // matrix groups by name again, as they are.
                retVal.Results = retVal.Results.ConvertAll(v => new TestTermVector { Name = v.Name, ResultsAchieved = v.ResultsAchieved, UntruncatedDetectedPoints = v.UntruncatedDetectedPoints, TestPass = v.TestPass });

                foreach (var result in retVal.Results)
                {
                    if (svDic.ContainsKey(result.Name))
                    {
                        result.Name += " (2)";
                    }
                    else if (maxDic.ContainsKey(result.Name))
                    {
                        result.Name += " (1)";
                    }
                }

                //Add all the vectors individual max points and value to test result
                AddVectorMaxElementsToResult(maxDic, retVal, vectorTotals);

                // With no vectors the loop never clears allVectorsHavePoints and the total is 0,
                // so the count check is what fails an empty matrix.
                if (string.IsNullOrEmpty(retVal.UntruncatedDetectedValue) || _allVectors.Count == 0)
                {
                    retVal.TestPass = false;
                    retVal.TotalPoints.ResultsAchieved = FAILING_RESULT_MSG;
                    retVal.FailMessage = FAIL_MESSAGE_STRING;
                }
                else
                {
                    // Only reached with a non-empty untruncated value, which
                    // SetTestPassAndResultAchieved needs to parse.
                    SetTestPassAndResultAchieved(retVal);
                }

                // A caller's fail reason overrides the message only when stopping on failure;
                // otherwise FAIL_MESSAGE_STRING or no message is kept.
                if (stopOnFail && failReason != string.Empty)
                {
                    retVal.FailMessage = failReason;
                }

                Logger.Write(string.Format("Total points for InnovationMatrix={0}, ReqVal={1}, Op={2}",
                    totalPoints, ReqVal, Op), THIS_MODULE, 3);

                Logger.Write(string.Format("InnovationMatrix.Eval: Name= {0}, pass= {1}", retVal.Name, retVal.TestPass), THIS_MODULE, 2);

                SetResultTestInfoNote(retVal);

                // Always false here; the parse and lookup failures that can occur in Eval surface
                // as exceptions instead of through this flag.
                retVal.TestError = false;

                retVal.Completed = true;

                return retVal;
            }
        }

        private Dictionary<string, string> ParseSelectSingleValue()
        {
            var retVal = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(SelectSingleValue))
            {
                return retVal;
            }

            // Segments without exactly one comma are dropped, for example a trailing ';'. A
            // repeated name makes Dictionary.Add throw ArgumentException.
            var svStringArr = SelectSingleValue.Split(new[] { ';' });
            foreach (var sv in svStringArr)
            {
                var parts = sv.Split(new[] { ',' });
                if (parts.Length == 2)
                    retVal.Add(parts[0].Trim(), parts[1].Trim());
            }

            foreach (var entry in retVal)
            {
                Logger.Write(string.Format("Parsed vector maximum: Name={0}, MaxPoints={1}",
                    entry.Key, entry.Value), THIS_MODULE, 3);
            }

            return retVal;
        }

        private Dictionary<string, List<string>> ParseParentChild()
        {
            var retVal = new Dictionary<string, List<string>>();
            if (string.IsNullOrEmpty(ParentChild))
            {
                return retVal;
            }

            // Every segment is kept, even one with no children, so "P,C1,C2;Q,C3" gives P with C1
            // and C2, and Q with C3. A trailing ';' adds an entry keyed by the empty string with
            // no children.
            var pcStringArr = ParentChild.Split(new[] { ';' });
            foreach (var pc in pcStringArr)
            {
                var parts = pc.Split(new[] { ',' });
                int i = 1;
                var childList = new List<string>();
                while (i < parts.Length)
                {
                    childList.Add(parts[i++].Trim());
                }
                retVal.Add(parts[0].Trim(), childList);
            }

            foreach (var entry in retVal)
            {
                foreach (var child in entry.Value)
                {
                    Logger.Write(string.Format("Parsed ParentChild: Parent={0}, Child={1}",
                        entry.Key, child), THIS_MODULE, 3);
                }
            }

            return retVal;
        }

        /// <summary>
        /// True when the key names a parent or appears in any parent's child list, so both kinds
        /// leave the plain-sum branch in GetTotalPoints.
        /// </summary>
        private bool IsParentChildVector(Dictionary<string, List<string>> parentChildDictionary, string key)
        {
            if (parentChildDictionary.ContainsKey(key))
                return true;

            foreach (var entry in parentChildDictionary)
            {
                foreach (var childName in entry.Value)
                {
                    if (key.Equals(childName))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the sum of capped points over all groups and, through vectorTotals, each group's
        /// raw total for the VectorMax rows. Points strings are parsed with decimal.Parse, so a
        /// non-numeric value throws out of Eval.
        /// </summary>
        private decimal GetTotalPoints(InnovationMatrixTestResult retVal, Dictionary<string, decimal> maxPointsDictionary,
            Dictionary<string, string> selectValueDictionary, Dictionary<string, List<string>> parentChildDictionary,
            out Dictionary<string, decimal> vectorTotals)
        {
            decimal totalPoints = 0;
            vectorTotals = new Dictionary<string, decimal>();

            var vectorDic = GetVectorsGroupedByName(retVal.Results);

            foreach (var vec in vectorDic)
            {
                decimal vectorPoints = 0;

                if (selectValueDictionary.ContainsKey(vec.Key))
                {
                    // Takes the highest non-blank Points in the group. With no numeric entries the
                    // group adds nothing and gets no vectorTotals entry. An op other than "max"
                    // also adds 0.
                    if (selectValueDictionary[vec.Key].ToLower() == OPERATOR_MAX && vec.Value.Count > 0)
                    {
                        var vecPoints = new List<decimal>();
                        foreach (var vector in vec.Value)
                        {
                            if (!string.IsNullOrEmpty(vector.Points))
                                vecPoints.Add(decimal.Parse(vector.Points));
                        }

                        if (vecPoints.Count == 0)
                            continue;

                        vecPoints.Sort();
                        vectorPoints = vecPoints[vecPoints.Count - 1];
                    }
                }
                else if (IsParentChildVector(parentChildDictionary, vec.Key))
                {
                    //x + (y + z + a) + (b+c+d)

                    if (!parentChildDictionary.ContainsKey(vec.Key))
                        continue;

                    foreach (var vector in vec.Value)
                    {
                        if (!string.IsNullOrEmpty(vector.Points))
                            vectorPoints += decimal.Parse(vector.Points);
                    }

                    // vectorTotal collects uncapped child points for reporting, while vectorPoints
                    // collects capped ones for scoring.
                    decimal vectorTotal = vectorPoints;

                    foreach (var childName in parentChildDictionary[vec.Key])
                    {
                        decimal childPoints = 0;
                        decimal childTotal = 0;
                        if (vectorDic.ContainsKey(childName))
                        {
                            foreach (var cVector in vectorDic[childName])
                            {
                                if (!string.IsNullOrEmpty(cVector.Points))
                                    childPoints += decimal.Parse(cVector.Points);
                            }

                            //childTotal = (y + z + a)
                            childTotal += childPoints;
                            // A child shared by two parents keeps the raw total recorded first,
                            // and its capped points are added to each parent.
                            if (!vectorTotals.ContainsKey(childName))
                                vectorTotals.Add(childName, childPoints);

                            string mpVal = string.Empty;
                            if (maxPointsDictionary.ContainsKey(childName))
                            {
                                mpVal = maxPointsDictionary[childName].ToString(CultureInfo.InvariantCulture);
                                // Example: parent X has 2 points, child Y has 4 with a cap of 3,
                                // and child Z has 1. Then vectorPoints becomes 2+3+1=6 and
                                // vectorTotal becomes 2+4+1=7.
                                if (childPoints > maxPointsDictionary[childName])
                                {
                                    childPoints = maxPointsDictionary[childName];
                                }
                            }

                            Logger.Write(string.Format("{0} vector calculated points={1}, MaxPoints={2}, value added to total={3}",
                                childName, childTotal, mpVal, childPoints), THIS_MODULE, 3);
                            //x + (childPoints=min((y + z + a)))
                            //total = x + childTotal = x + (y + z + a)
                            vectorTotal += childTotal;
                            vectorPoints += childPoints;
                        }

                    }

                    //We will need a separate vector totals entry for the entire set
                    vectorTotals.Add(vec.Key, vectorTotal);

                    //handle when vectorPoints is greater than the max
                    var mpValParent = string.Empty;
                    var vectorPoints_str = vectorPoints.ToString(CultureInfo.InvariantCulture);
                    if (maxPointsDictionary.ContainsKey(vec.Key))
                    {
                        mpValParent = maxPointsDictionary[vec.Key].ToString(CultureInfo.InvariantCulture);
                        // The parent cap applies after the children are added, so in the example a
                        // cap of 5 on X adds 5 to the total while vectorTotals keeps X at 7.
                        if (vectorPoints > maxPointsDictionary[vec.Key])
                        {
                            vectorPoints = maxPointsDictionary[vec.Key];
                        }
                    }
                    var vectorPoints_max = vectorPoints.ToString(CultureInfo.InvariantCulture);

                    Logger.Write(string.Format("{0} vector calculated points={1}, MaxPoints={2}, value added to total={3}",
                                vec.Key, vectorPoints_str, mpValParent, vectorPoints_max), THIS_MODULE, 3);
                }
                else if (!vectorTotals.ContainsKey(vec.Key))
                {
                    // A plain group sums all its non-blank points; its raw sum is recorded before
                    // the cap. For example, points 2 and 3 with a cap of 4 record 5 and add 4.
                    foreach (var vector in vec.Value)
                    {
                        if (!string.IsNullOrEmpty(vector.Points))
                            vectorPoints += decimal.Parse(vector.Points);
                    }

                    vectorTotals.Add(vec.Key, vectorPoints);

                    string mpVal = string.Empty;
                    var vectorPoints_str = vectorPoints.ToString(CultureInfo.InvariantCulture);
                    if (maxPointsDictionary.ContainsKey(vec.Key))
                    {
                        mpVal = maxPointsDictionary[vec.Key].ToString(CultureInfo.InvariantCulture);
                        if (vectorPoints > maxPointsDictionary[vec.Key])
                        {
                            vectorPoints = maxPointsDictionary[vec.Key];
                        }
                    }

                    var vectorPoints_max = vectorPoints.ToString(CultureInfo.InvariantCulture);

                    Logger.Write(string.Format("{0} vector calculated points={1}, MaxPoints={2}, value added to total={3}",
                                vec.Key, vectorPoints_str, mpVal, vectorPoints_max), THIS_MODULE, 3);
                }

                // A group that was skipped with continue never reaches this line, which leaves its
                // contribution at zero.
                totalPoints += vectorPoints;
            }

            return totalPoints;
        }

        private void SetTestPassAndResultAchieved(InnovationMatrixTestResult retVal)
        {
            // Parses the full-precision total, so the truncated display value never changes the
            // outcome. Example: a total of 12 with ReqVal 10 and GE passes.
            decimal detValue = decimal.Parse(retVal.UntruncatedDetectedValue, CultureInfo.InvariantCulture);

            bool testPassed;
            switch (Op)
            {
                case BinaryOperator.EQ:
                    testPassed = (detValue.Equals(retVal.RequiredValue));
                    break;
                case BinaryOperator.GE:
                    testPassed = (detValue >= retVal.RequiredValue);
                    break;
                case BinaryOperator.GT:
                    testPassed = (detValue > retVal.RequiredValue);
                    break;
                case BinaryOperator.LE:
                    testPassed = (detValue <= retVal.RequiredValue);
                    break;
                case BinaryOperator.LT:
                    testPassed = (detValue < retVal.RequiredValue);
                    break;
                case BinaryOperator.NE:
                    testPassed = (detValue != retVal.RequiredValue);
                    break;
                default:
                    // Unreachable for the six operators accepted by IsOperatorValid; any other
                    // value stops Eval with this exception.
                    throw new InvalidOperationException("Invalid operator for innovation matrix test");
            }

            retVal.TotalPoints.ResultsAchieved = testPassed ? PASSING_RESULT_MSG : FAILING_RESULT_MSG;
            retVal.TestPass = testPassed;
        }

        private void AddVectorMaxElementsToResult(Dictionary<string, decimal> maxPointsDictionary, InnovationMatrixTestResult retVal, Dictionary<string, decimal> vectorTotals)
        {
            // A single blank row keeps VectorMaximiums non-empty when no caps are configured.
            if (maxPointsDictionary.Count == 0)
            {//If there are no vector maximum's, add a dummy vector max with blank columns - avoids exceptions
                retVal.VectorMaximiums.Add(new VectorMax {Name = "", MaxPoints = "", RawTotal = ""});
                return;
            }

            foreach (var mp in maxPointsDictionary)
            {
                retVal.VectorMaximiums.Add(new VectorMax
                {
                    Name = mp.Key,
                    MaxPoints = mp.Value.ToString(CultureInfo.InvariantCulture),
                    RawTotal = vectorTotals.ContainsKey(mp.Key) ? vectorTotals[mp.Key].ToString(CultureInfo.InvariantCulture) : "0"
                });
            }
        }

        private Dictionary<string, List<TestTermVector>> GetVectorsGroupedByName(IEnumerable<TestTermVector> vectors)
        {
            var retVal = new Dictionary<string, List<TestTermVector>>();
            foreach (var vector in vectors)
            {
                if (!retVal.ContainsKey(vector.Name))
                {
                    retVal.Add(vector.Name, new List<TestTermVector>());
                }
                retVal[vector.Name].Add(vector);
            }

            return retVal;
        }

        private void LogAllVectorsBeforeProcessing()
        {
            Logger.Write("Evaluating InnovationMatrix", THIS_MODULE, 3);
            int i = 0;
            foreach (var result in _allVectors)
            {
                Logger.Write(string.Format("Vector {0}: Name={1}, ResultsAchieved={2}, Points={3}, TestPass={4}", i, result.Name, result.ResultsAchieved, result.Points, result.TestPass), THIS_MODULE, 3);
                i++;
            }
        }

        private Dictionary<string, decimal> ParseMaxPoints()
        {
            var retVal = new Dictionary<string, decimal>();
            if (string.IsNullOrEmpty(MaxPoints))
            {
                return retVal;
            }

            var maxSplitArr = MaxPoints.Split(new[] { ';' });
            foreach (var max in maxSplitArr)
            {
                var parts = max.Split(new[] { ',' });
                decimal result;
                // Entries whose cap is not a decimal, or that lack exactly one comma, are ignored.
                // A repeated name throws ArgumentException from Add.
                if (parts.Length == 2 && decimal.TryParse(parts[1].Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                    retVal.Add(parts[0].Trim(), result);
            }

            foreach (var entry in retVal)
            {
                Logger.Write(string.Format("Parsed vector maximum: Name={0}, MaxPoints={1}",
                    entry.Key, entry.Value), THIS_MODULE, 3);
            }

            return retVal;
        }

    }

    /// <summary>
    /// A test results element that hold the results of a Innovation Matrix test
    /// </summary>
    [XmlType(AnonymousType = false, TypeName = "InnovationMatrixTest.Result")]
    public class InnovationMatrixTestResult : TestTermResult
    {
        /// <summary>
        /// Get/sets the operator of the test
        /// </summary>
        [XmlAttribute(AttributeName = "Op")]
        public BinaryOperator Op { get; set; }

        /// <summary>
        /// Get/sets the value required by the operator
        /// </summary>
        [XmlAttribute(AttributeName = "ReqVal")]
        public decimal RequiredValue;

        /// <summary>
        /// Instantiates a new results for serialization
        /// </summary>
        public InnovationMatrixTestResult()
        {
            //For serialization
            Results = new List<TestTermVector>();
            // The parameterless constructor also creates both lists, so they are non-null on
            // deserialization and on direct construction.
            VectorMaximiums = new List<VectorMax>();
        }

        /// <summary>
        /// Instantiates a new results element from the overall test
        /// </summary>
        /// <param name="tl"></param>
        internal InnovationMatrixTestResult(InnovationMatrixTest tl)
            : base(tl)
        {
            Op = tl.Op;
            DisplayInReport = tl.DisplayInReport;
            Results = new List<TestTermVector>();
            VectorMaximiums = new List<VectorMax>();
            // The raw setting strings are copied so the serialized result shows the configuration
            // it was scored with.
            MaxPoints = tl.MaxPoints;
            SelectSingleValue = tl.SelectSingleValue;
            ParentChild = tl.ParentChild;
        }

        [XmlElement(ElementName = "Vector.Result")]
        public List<TestTermVector> Results { get; set; }

        [XmlElement(ElementName = "Vector.Total")]
        public TestTermVector TotalPoints { get; set; }

        [XmlElement(ElementName = "VectorMax")]
        public List<VectorMax> VectorMaximiums { get; set; }

        [XmlAttribute(AttributeName = "MaxPoints")]
        public string MaxPoints { get; set; }

        [XmlAttribute(AttributeName = "SelectSingleValue")]
        public string SelectSingleValue { get; set; }

        [XmlAttribute(AttributeName = "ParentChild")]
        public string ParentChild { get; set; }

        [XmlAttribute(AttributeName = "DisplayPrecision")]
        public uint DisplayPrecision { get; set; }

        [XmlAttribute(AttributeName = "DetectedValue")]
        public string DetectedValue { get; set; }

        [XmlAttribute(AttributeName = "UntruncatedDetectedValue")]
        public string UntruncatedDetectedValue { get; set; }

        [XmlAttribute(AttributeName = "FailMessage")]
        public string FailMessage { get; set; }

        [XmlAttribute(AttributeName = "TestError")]
        public bool TestError { get; set; } //Used to tell the PVT that the test did not evaluate

        [XmlAttribute(AttributeName = "InnovationMatrixEvaluationComplete")]
        public bool Completed { get; set; }
        
    }
}
