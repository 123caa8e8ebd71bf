/*
 * The states of a test. The wizard compares statuses as text (a test list's Status without its
 * spaces against a member name, Enum.Parse of a hand-off file's Status), so every member has a
 * value of its own and ToString gives its own name.
 */
namespace Intel.PVT.ApplicationModel.TestInfo
{
    public enum TestStatus
    {
        NotStarted,
        NotRun,
        NotComplete,
        Complete,
        Completed,
        Passed,
        Fail,
        Failed,
        FormFilled,
        FormAttached,
        ResultImported,
        Untested
    }
}
