/*
 * The status colours of the wizard's test list; a test's AlertColor holds the name as text.
 */
namespace Intel.PVT.Forms.LocControls
{
    public enum AlertColors
    {
        Green,
        Yellow,
        Red
    }
}
