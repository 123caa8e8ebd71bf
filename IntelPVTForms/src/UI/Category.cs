/*
 * Log priorities of the wizard's pages, passed to Logger.Write as (int)Category.X; priorities run
 * from 1 for errors to 4 for trace detail.
 */
namespace Intel.PVT.UI.Forms
{
    public enum Category
    {
        /// <summary>An exception was caught.</summary>
        Exception = 1
    }
}
