/*
 * Declares a single query that returns the machine's network adapters as a list of NICAdapter
 * entries.
 */
using System.Collections.Generic;
using Microsoft.Win32;



namespace Intel.PVT.Detection.Platform.PlatformLib
{
    /// <summary>
    /// Reference : http://flylib.com/books/en/3.542.1.80/1/ 
    /// </summary>
    public interface INic
    {
        System.Collections.Generic.List<NICAdapter> GetNICAdapters();
    }
}
