/*
 * Declares the types that connect the test tool to its host. UserAlertCallback receives a message,
 * a caption, the UserAlertOptions button set, a UserAlertIcon and a UserAlertCondition, and
 * returns the chosen UserAlertResponse. TestCompleteSignal reports each finished test. The
 * remaining enums are plain settings values, and in each one the member worth zero is what an
 * unset field of that type holds.
 */
using System;

namespace Intel.PVT.Conformance
{
    /// <summary>
    /// UserAlertOptions and UserAlertResponse are numbered separately, so casting one to the other
    /// gives the wrong member: YES_NO_CANCEL (3) cast to a response is NO (3), so values have to be
    /// mapped by name.
    /// </summary>
    public delegate UserAlertResponse UserAlertCallback(string message, string caption, UserAlertOptions alertOpts, UserAlertIcon icon, UserAlertCondition cond, string NagMessage);

    public delegate void TestCompleteSignal(string testName, bool testPass, bool continueRunning, bool testStarted);

    public enum UserAlertResponse
    {
        /// <summary>
        /// Because OK is 0, it is default(UserAlertResponse), the value an unassigned response
        /// holds.
        /// </summary>
        OK          = 0,
        CANCEL      = 1,
        YES         = 2,
        NO          = 3,
        RETRY       = 4,                    // only available with AbortRetryIgnore
        FAIL        = 5,                    // Only available with AbortRetryIgnore        

        /// <summary>
        /// The wizard's names for its answers: Success when the user confirmed, Failure when the
        /// prompt was cancelled or closed.
        /// </summary>
        Success     = OK,
        Failure     = CANCEL,
    }

    public enum UserAlertOptions
    {
        /// <summary>
        /// Only OK has an explicit number; the others take 1 to 5 in declaration order, so
        /// inserting a member would renumber every later one.
        /// </summary>
        OK = 0,
        OK_CANCEL,
        ABORT_RETRY_IGNORE,
        YES_NO_CANCEL,
        YES_NO,
        RETRY_CANCEL,

        /// <summary>
        /// The wizard's names for the same button sets, with explicit values so they renumber
        /// nothing. None, used for error boxes, shows the OK button alone.
        /// </summary>
        Ok          = OK,
        OkOnly      = OK,
        OKOnly      = OK,
        None        = OK,
        OkCancel    = OK_CANCEL,
        OKCancel    = OK_CANCEL,
        YesNo       = YES_NO,
        RetryCancel = RETRY_CANCEL,
    }

    /*
     * Type of alert
     */
    public enum UserAlertIcon
    {
        ICON_EXCLAMATION    = 0,
        ICON_WARNING        = 1,
        ICON_INFO           = 2,
        ICON_ERROR          = 3,
        ICON_QUESTION       = 4
    }

    /*
     * When to display
     */
    public enum UserAlertTime
    {
        BEFORE = 0,
        /// <summary>
        /// AFTER_FAIL is implicitly 1 and AFTER_PASS is 2.
        /// </summary>
        AFTER_FAIL,
        AFTER_PASS
    }

    /*
     * Does the alert continue flow or block execution
     */
    public enum UserAlertCondition
    {
        NONE = 0,
        SLEEP,

        /// <summary>
        /// The wizard's name for SLEEP: it accepts the answer only after Windows has sent a power
        /// broadcast, i.e. the system has slept and resumed.
        /// </summary>
        EnableDevice = SLEEP,
    }

    /*
     * Warning type
     */
    public enum WarnType
    {
        /// <summary>
        /// NONE is 0, so a WarnType left unset gives no warning.
        /// </summary>
        NONE = 0,
        WARN_FAIL, /* Warns user only on failure */
        WARN_PASS, /* Warns user only on success */
        WARN_ALWAYS, /* Warns the user always */
        NORMAL = NONE,      /* TestSpec's and TestList's spelling of NONE */
        WARN_NONE = NONE    /* ConformanceEngine's spelling of NONE */
    };

    /*
     * Enumerate possible actions to take on test failure
     */
    public enum TestAction
    {
        /// <summary>
        /// CONTINUE is 0 and therefore the default action; the later members are implicitly 1 to 4.
        /// </summary>
        CONTINUE        = 0,    // Run next test
        FAIL_STOP,              // Fail and stop running the remainder of the tests
        SUCCESS_STOP,           // Success and stop running the remainder of the tests
        FAIL_CANCEL_SUBTESTS,   // Fail and skip all subtests by cancelling
        FAIL_SKIP,              // Fail an skip all subtests by skipping
    }

    /*
     * TernaryOperator to determine length of target data.
     */
    public enum TernaryOperator
    {
        RANGE       = 0,    /* Pick out an entire range of bits to use for determining string length (pick only one option) */
        BIT_EQUAL   = 1,    /* A particular bit must be set to have a particular value (pick 0 to length-1 options) */
        DIFFERENCE  = 2,    /* The difference between two bits determined length (pick two options) */
        SUM         = 3,    /* The sum of two bits determined length (pick two options) */
        DIVIDE      = 4,    /* One bit divided by another bit determined length (pick two options) */
        MULTIPLY    = 5     /* One bit times another bit determined length (pick two options) */
    };

    /*
     * ResultsReorderType enumerates possible ways to sort results
     */
    public enum ResultsReorderType
    {
        /// <summary>
        /// With REORDER_NONE at 0, an unset ResultsReorderType leaves results unsorted.
        /// </summary>
        REORDER_NONE = 0,       // Don't sort results (report normally)
        REORDER_FAIL_FIRST = 1, // Reorder results so that failures come first, use RetrieveSubTestResult to retrieve failed tests in order without changing internal ordering
        REORDER_PASS_FIRST = 2, // Reorder results, etc, but so that passing tests come first
    }
}
