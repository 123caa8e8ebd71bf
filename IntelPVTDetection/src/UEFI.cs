/*
 * Answers two boot-mode checks as named test results. The first runs bcdedit and decides from its
 * first line that begins with "path" whether the boot loader is an .efi image. The second asks
 * PowerShell whether Secure Boot is on. The class is a lazily created singleton guarded by a lock,
 * and both properties turn every failure into a TestFailureException, so callers see one failure
 * type.
 */
using System;
using System.Diagnostics;
using System.IO;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
  public sealed class UEFI
  {
    /// <summary>
    /// Lock object for the double-checked creation in Instance; it is set in the static constructor
    /// so it exists before any Instance read.
    /// </summary>
    private static readonly object SyncRoot;
    private static UEFI _instance;

    private const string THIS_MODULE = "UEFI";

    static UEFI()
    {
      SyncRoot = new object();
    }

    private UEFI()
    {
    }

    public static UEFI Instance
    {
      get
      {
        // The outer test skips the lock once the instance exists. The inner test stops two threads
        // that both saw null from each creating one.
        if (_instance == null)
        {
          lock (SyncRoot)
          {
            if (_instance == null)
            {
              _instance = new UEFI();
            }
          }
        }
        return _instance;
      }
    }

    [Pvt("/UEFI/BootConfigStatus", "Verify the system is UEFI by checking boot config manager file")]
    public bool BootConfigStatus
    {
      get
      {
        using (new Tracer(THIS_MODULE))
        {
          try
          {
            // The parent of the System folder is the Windows directory, and its sysnative alias
            // lets a 32-bit process under WOW64 reach the native bcdedit rather than the
            // redirected copy.
            var root = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System));
            var file = root + @"\sysnative\bcdedit.exe";
            if (!File.Exists(file))
            {
              file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "bcdedit.exe");
            }
            if (File.Exists(file))
            {
              // Redirecting the output streams requires UseShellExecute to be false.
              var procInfo = new ProcessStartInfo(file)
              {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
              };

              string output;
              string error;
              using (var process = Process.Start(procInfo))
              {
                output = process.StandardOutput.ReadToEnd();
                error = process.StandardError.ReadToEnd();
                process.WaitForExit();
              }
              var result = new StringReader(output);
              string line;
              // Lines not starting with "path" are skipped, and the first one that does decides
              // the result. For example, "path \Windows\system32\winload.efi" contains ".efi"
              // ignoring case and returns true; any other path line returns false. If no line
              // starts with "path", the loop ends and the exception below carries the captured
              // error text.
              while ((line = result.ReadLine()) != null)
              {
                if (line.IndexOf("path") != 0)
                {
                  continue;
                }
                if (line.ToLower().Contains(".efi"))
                {
                  return true;
                }
                return false;
              }
              throw new Exception("There was a problem finding the boot config manager path. " + error);
            }
            throw new Exception("Bcdedit.exe could not be found.");
          }

          catch (Exception ex)
          {
            // Both exceptions thrown above and any failure from starting the process end here,
            // rewrapped with their message kept.
            throw new TestFailureException("The UEFI detection test could not be completed. " + ex.Message);
          }
        }
      }
    }

    [Pvt("/UEFI/SecureBootEnabled", "Returns whether SecureBoot is enabled")]
    public bool SecureBootEnabled
    {
      get
      {
        using (new Tracer(THIS_MODULE))
        {
          try
          {
            // The script output is compared exactly and case-sensitively with "True" and "False"
            // below; any other text is treated as a failure.
            string result = PowershellUtil.InvokePowershellScript("Confirm-SecureBootUEFI");

            if (string.IsNullOrEmpty(result))
            {
              // This is happening on the surface pro 3 in cases where secure 
              // boot is disabled in the BIOS settings.
              throw new Exception();
            }

            if (result.Equals("True"))
            {
              return true;
            }

            if (result.Equals("False"))
            {
              return false;
            }

            // If the result is not "true" or "false", it is not a valid result
            throw new Exception();
          }
          catch (Exception)
          {
            // This error can happen for 2 reasons.
            // 1. The system is not UEFI compatible
            // 2. The user lacks the necessary permissions. (Running powershell as an admin should fix this issue)
            throw new TestFailureException("UEFI query failed. SecureBoot is not supported on this system.");
          }
        }
      }
    }

  }
}
