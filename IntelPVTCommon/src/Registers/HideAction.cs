/*
 * Values written as one byte to the P2SB hide register (device 31, function 1, offset E1h, the
 * upper byte of P2SBC, whose bit 0 is HIDE). The callers spell the two actions several ways; the
 * spellings are aliases of the same two values.
 */
namespace Intel.PVT.Common
{
    public enum HideAction : byte
    {
        /// <summary>
        /// Clears HIDE, so the P2SB device answers configuration cycles.
        /// </summary>
        Show = 0x00,
        Unhide = Show,
        UnHide = Show,
        UNHIDE_ALL = Show,

        /// <summary>
        /// Sets HIDE, so the P2SB device reads as absent.
        /// </summary>
        Hide = 0x01,
        HIDE_BITS = Hide
    }
}
