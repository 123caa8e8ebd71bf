/*
 * Holds one map, shared by the whole process, from test name to pass result; TestWorker fills it
 * as tests finish.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows;



namespace Intel.ConformanceApps.PVT
{
    public class PVTTestInfoMgr
    {
       public static Dictionary<string, bool> TestResults = new Dictionary<string, bool>();
    }
}
