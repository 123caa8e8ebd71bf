/*
 * Supplies fixed-value properties tagged with Pvt paths so unit tests can exercise path lookup.
 * Test is a lazily created singleton whose properties return constants, a fixed array, or a lazily
 * built array of TestInstance objects. Each TestInstance has its own value and its own lazily
 * built child array, so paths can nest to any depth, with each level's value one higher than its
 * parent's. BogusTestClass and BogusTestClass2 offer Pvt-tagged properties on classes that provide
 * an instance differently from Test.
 */
using System;
using Intel.PVT.Detection.Platform.PlatformLib;

namespace Intel.PVT.Detection
{
    internal class Test
    {
        /// <summary>
        /// Lock object for the double-checked creation in Instance, shared by all threads.
        /// </summary>
        private static readonly object syncRoot = new Object();

        /// <summary>
        /// An explicit static constructor, even an empty one, keeps the runtime from running static
        /// field initializers before the type is first used.
        /// </summary>
        static Test()
        {
        }

        /// <summary>
        /// Private, so the only instance is the one Instance creates.
        /// </summary>
        private Test()
        {
        }

        private static Test _instance = null;

        public static Test Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check, under
                // the lock, stops two threads that both saw null from each building an instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new Test();
                    }
                }

                return _instance;
            }
        }
        [Pvt("/Test/TestBool",
            "ULT test path that returns a bool. Always returns true.")]
        public bool TestBool
        {
            get
            {
                return _testBool;
            }
        }
        [Pvt("/Test/TestString",
            "ULT test path that returns a string. Always returns 'foo'")]
        public string TestString
        {
            get
            {
                return _testString;
            }
        }
        [Pvt("/Test/TestUlong",
            "ULT test path that returns a ulong. Always returns 42")]
        public ulong TestUlong
        {
            get
            {
                return _testUlong;
            }
        }
        [Pvt("/Test/TestArray",
            "ULT test path that returns a ulong. Always returns {1, 2, 3, 4, 5, 6, 7, 8, 9, 10}")]
        public ulong[] TestArray
        {
            get
            {
                return _testArray;
            }
        }
        [Pvt("/Test/InstanceArray",
            "ULT test path that returns an array of TestInstance",
            Countable = true)]
        public TestInstance[] InstanceArray
        {
            get
            {
                // Built on first read and reused afterwards, so a change to an element's TestUlong
                // is seen by later reads. This check takes no lock.
                if (_instanceArray == null)
                {
                    _instanceArray = new TestInstance[10];
                    for (int i = 0; i < _instanceArray.Length; ++i)
                    {
                        // Every element starts at 42 + 1 = 43, and each has its own child array,
                        // not yet built.
                        _instanceArray[i] = new TestInstance(_testUlong + 1);
                    }
                }
                return _instanceArray;
            }
        }
        [Pvt("/Test/BogusArray",
            "ULT test path that returns an ulong. Always returns 42.",
            Countable = true)]
        public ulong BogusArray
        {
            get
            {
                return _bogusArray;
            }
        }
        #region Private members

        /// <summary>
        /// Values behind the fixed paths. _instanceArray stays null until InstanceArray is first
        /// read.
        /// </summary>
        private const bool _testBool = true;
        private const string _testString = "foo";
        private const ulong _testUlong = 42;
        private readonly ulong[] _testArray = new ulong[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10};
        private TestInstance[] _instanceArray = null;
        private const ulong _bogusArray = 42;

        #endregion
    }
    internal class TestInstance
    {
        /// <summary>
        /// The argument replaces the field initializer of 43, so the value of /testUlong always
        /// comes from the caller.
        /// </summary>
        public TestInstance(ulong testUlong)
        {
            _testUlong = testUlong;
        }

        [Pvt("/testUlong",
            "ULT test path that returns an ulong. Always returns 43.")]
        public ulong TestUlong
        {
            get
            {
                return _testUlong;
            }
            // Writable, unlike Test's paths. A new value reaches children only if it is set before
            // this object's InstanceArray is first read, because the children copy the value when
            // they are built.
            set
            {
                _testUlong = value;
            }
        }
        [Pvt("/InstanceArray",
            "ULT test path that returns an array of TestInstance",
            Countable = true)]
        public TestInstance[] InstanceArray
        {
            get
            {
                if (_instanceArray == null)
                {
                    _instanceArray = new TestInstance[10];
                    for (int i = 0; i < _instanceArray.Length; ++i)
                    {
                        // Each child gets its parent's value plus one: Test's array holds 43s,
                        // their children 44s, and the next level 45s.
                        _instanceArray[i] = new TestInstance(_testUlong+1);
                    }
                }
                return _instanceArray;
            }
        }
        #region Private members
        
        private TestInstance[] _instanceArray = null;
        private ulong _testUlong = 43;

        #endregion
    }
    /// <summary>
    /// Has no Instance member and only the implicit public constructor.
    /// </summary>
    internal class BogusTestClass
    {
        [Pvt("/BogusTestClass/BadClass",
            "ULT test path that returns an ulong. Always returns 42.")]
        public ulong TestUlong
        {
            get
            {
                return _testUlong;
            }
        }

        #region Private members

        private const ulong _testUlong = 42;

        #endregion
    }
    internal class BogusTestClass2
    {
        static BogusTestClass2()
        {
            _instance = new BogusTestClass2();
        }

        private BogusTestClass2()
        {
        }
        private static BogusTestClass2 _instance;

        /// <summary>
        /// Returns the int 42. The _instance built by the static constructor is never exposed.
        /// </summary>
        public static int Instance
        {
            get
            {
                return 42;
            }
        }

        [Pvt("/BogusTestClass2/BadClass",
            "ULT test path that returns an ulong. Always returns 42.")]
        public ulong TestUlong
        {
            get
            {
                return _testUlong;
            }
        }

        #region Private members

        private const ulong _testUlong = 42;

        #endregion
    }
}
