/*
 * What TestWorker reports to the page that started it: the state of the run, the progress in
 * percent, whether the tests passed so far, and a test name or error text.
 */
namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// State of a test run as TestWorker reports it
    /// </summary>
    public enum TestReturnState
    {
        /// <summary>A test has started; the message is its name.</summary>
        Initiated,
        /// <summary>The configuration is loaded and the run begins.</summary>
        Start,
        /// <summary>A test has finished and the run goes on; the message is its name.</summary>
        Continue,
        /// <summary>The last test has finished.</summary>
        Completed,
        /// <summary>The user stopped the run.</summary>
        Abort,
        /// <summary>A failed test stopped the run; the message is its name.</summary>
        FailStop,
        /// <summary>The run could not go on; the message says why.</summary>
        Error
    }

    /// <summary>
    /// Receives TestWorker's reports, on the worker's thread
    /// </summary>
    public delegate void TestCallback(TestReturnState state, double percent, bool testPass, string msg);

    /// <summary>
    /// A method without arguments, started on a pool thread with BeginInvoke
    /// </summary>
    public delegate void NoArgDelegate();
}
