/*
 * Icon codes for the wizard's message box, which takes the icon as an int (1 warning, 2 question,
 * 3 info, 4 check mark).
 */
namespace Intel.PVT.UI.Forms
{
    public static class MsgIcon
    {
        /// <summary>The warning icon.</summary>
        public const int Exclamation = 1;
    }
}
