/*
 * Runs a PowerShell script in a runspace of this process (System.Management.Automation) and
 * returns what it wrote to its output, one line per output object, so a script that yields one
 * value returns just that value's text. A script that writes to its error stream ends in a
 * DetectionException carrying those errors; where PowerShell itself is not available the runtime's
 * exception reaches the caller. Used by the BIOS and UEFI checks for the firmware variables.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
    public static class PowershellUtil
    {
        private const string THIS_MODULE = "PowershellUtil";

        /// <summary>
        /// Runs the script and returns its output objects as text, joined by line breaks.
        /// </summary>
        /// <param name="script">PowerShell script text, e.g. "Confirm-SecureBootUEFI"</param>
        /// <exception cref="DetectionException">the script reported errors</exception>
        public static string InvokePowershellScript(string script)
        {
            using (new Tracer(THIS_MODULE))
            {
                using (PowerShell powerShell = PowerShell.Create())
                {
                    powerShell.AddScript(script);
                    var lines = new List<string>();
                    foreach (PSObject result in powerShell.Invoke())
                    {
                        if (result != null)
                        {
                            lines.Add(result.ToString());
                        }
                    }

                    if (powerShell.Streams.Error.Count > 0)
                    {
                        var errors = new List<string>();
                        foreach (ErrorRecord error in powerShell.Streams.Error)
                        {
                            errors.Add(error.ToString());
                        }
                        string message = string.Format("PowerShell script \"{0}\" failed: {1}", script, string.Join(" ", errors));
                        Logger.Write(message, THIS_MODULE, 1);
                        throw new DetectionException(message);
                    }

                    string output = string.Join(Environment.NewLine, lines);
                    Logger.Write(string.Format("PowerShell script \"{0}\" returned: {1}", script, output), THIS_MODULE, 4);
                    return output;
                }
            }
        }
    }
}
