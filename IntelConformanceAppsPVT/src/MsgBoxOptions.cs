/*
 * The values MsgBox takes and returns. Its first constructors take the icon as an int code (1
 * warning, 2 question, 3 info, 4 check mark, anything else none); MsgBoxButton, MsgBoxQuestionType
 * and Prompts name codes that callers pass there. The other constructors take Icons, FontColor and
 * FontWght.
 */
namespace Intel.ConformanceApps.PVT
{
    /// <summary>
    /// The button the user pressed; Null when the box closed without a dialog result
    /// </summary>
    public enum MsgBoxResult
    {
        Yes,
        No,
        ThirdOption,
        Null
    }

    /// <summary>
    /// Icon beside the message
    /// </summary>
    public enum Icons
    {
        warning = 1,
        question = 2,
        info = 3,
        checkmark = 4
    }

    /// <summary>
    /// Colour of the message text
    /// </summary>
    public enum FontColor
    {
        Blue
    }

    /// <summary>
    /// Weight of the message text
    /// </summary>
    public enum FontWght
    {
        Normal,
        Bold
    }

    /// <summary>
    /// Icon code for a plain notice that has only its OK button
    /// </summary>
    public static class MsgBoxButton
    {
        /// <summary>No icon.</summary>
        public const int OK = 0;
    }

    /// <summary>
    /// Icon code for a question box
    /// </summary>
    public static class MsgBoxQuestionType
    {
        /// <summary>The warning icon.</summary>
        public const int Warning = 1;
    }

    /// <summary>
    /// Icon codes of MainWindow's start-up prompts, cast to int
    /// </summary>
    public enum Prompts
    {
        /// <summary>The warning icon.</summary>
        Prompt1 = 1,
        /// <summary>The question icon.</summary>
        Prompt2 = 2
    }
}
