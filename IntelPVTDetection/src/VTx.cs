/*
 * Reads the IA32_FEATURE_CONTROL MSR to report two things: whether firmware has set the lock bit,
 * and whether VMX is enabled inside or outside SMX. The single-processor checks use the first CPU
 * from the processor model. The MT variants walk every hardware thread, read the register pinned
 * to that thread, and throw a TestFailureException naming the package, core and thread at the
 * first one that fails. Every read is preceded by a check that the platform defines the MSR. The
 * class is a lock-guarded lazy singleton.
 */
using System.Collections.Generic;
using Intel.PVT.Common;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Driver.DriverLib;
using Intel.PVT.Detection.Resources;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Logger = Microsoft.Practices.EnterpriseLibrary.Logging.Logger;

namespace Intel.PVT.Detection
{
  internal class VTx
  {
    /// <summary>
    /// Lock for the double-checked creation in Instance: the outer null test avoids locking once
    /// created, and the inner one stops a second creation.
    /// </summary>
    private static readonly object syncRoot = new object();
    private static VTx _instance;

    //Bit definitions for IA32_FEATURE_CONTROL
    private const ulong MSR_LOCK_BIT = 0x01;
    /// <summary>
    /// These masks are bit 1 (value 2) and bit 2 (value 4); the lock bit above is bit 0 (value 1).
    /// </summary>
    private const ulong BIT_OFFSET_VMX_IN_SMX = 1 << 1;
    private const ulong BIT_OFFSET_VMX_NO_SMX = 1 << 2;

    private VTx() { }

    public static VTx Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (syncRoot)
          {
            if (_instance == null)
            {
              _instance = new VTx();
            }
          }
        }
        return (_instance);
      }
    }

    [Pvt("/VTx/BiosVTxCapable", "Determines whether Feature Control Lock bit is set")]
    public bool IsBiosVTxCapable
    {
      get
      {
        return GetBiosVTxCapable();
      }
    }
    internal bool GetBiosVTxCapable()
    {
      // Checks only the first processor that GetCPUs returns; IsBiosVTxCapableMT covers every
      // thread.
      return GetBiosVTxCapable(DetectionEngine.ProcessorModel.GetCPUs()[0]);
    }

    internal bool GetBiosVTxCapable(ILogicalProcessor lp)
    {
      using (new Tracer("VTx"))
      {
        try
        {
          // Testing that the MSR is defined before reading it turns a platform without the
          // register into a test failure instead of a read attempt.
          if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x3A_IA32_FEATURE_CONTROL))
          {
            throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", CPU.MSR_0x3A_IA32_FEATURE_CONTROL));
          }

          // The read is pinned to lp so the value comes from that processor's own copy of the
          // register.
          ulong val = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x3A_IA32_FEATURE_CONTROL, lp);

          // Only bit 0 is tested. For example, val 0x5 gives true, while 0x4 gives false even
          // though a VMX bit is set.
          return ((val & MSR_LOCK_BIT) != 0x00);
        }
        catch (DriverLibException e)
        {
          // Only driver-library failures are logged and rewrapped here; the TestFailureException
          // from the MSR check passes up unchanged.
          string msg = string.Format("/VTx/BiosVTxCapable: Failed to load driver library ({0})", e.Message);
          Logger.Write(msg, "VTx", 1);
          throw new DetectionException(msg);
        }
      }
    }

    [Pvt("/VTx/BiosVTxCapableMT", "Determines whether Feature Control Lock bit is set")]
    public bool IsBiosVTxCapableMT
    {
      get
      {
        using (new Tracer("VTx"))
        {
          List<ICpuThread> threads = DetectionEngine.ProcessorModel.GetThreads();
          // Stays false only when the thread list is empty. A failing thread throws, so reaching
          // the return with any threads means all of them passed.
          bool atleastOneIteration = false;
          foreach (var thread in threads)
          {
            if (!GetBiosVTxCapable(thread))
            {
              // thread.Parent is cast to ILogicalProcessor to get the core Id, and Parent.Parent
              // gives the package Id.
              string s = string.Format("Package: {0} Core: {1} Thread:{2}", thread.Parent.Parent.Id, ((ILogicalProcessor)thread.Parent).Id, ((ILogicalProcessor)thread).Id);
              throw new TestFailureException(string.Format("{0} {1}", TestFailures.BIOSCapable_Test_Failed, s));
            }
            atleastOneIteration = true;
          }
          return atleastOneIteration;
        }
      }

    }

    [Pvt("/VTx/BiosVTxEnabledMT", "Determines whether VMX is enabled in or out of SMX")]
    public bool IsBiosVTxEnabledMT
    {
      get
      {
        using (new Tracer("VTx"))
        {
          List<ICpuThread> threads = DetectionEngine.ProcessorModel.GetThreads();
          // Same rule as the capable check: false only for an empty thread list, and true when
          // every thread passed.
          bool atleastOneIteration = false;
          foreach (var thread in threads)
          {
            if (!GetBiosVTxEnabled(thread))
            {
              string s = string.Format("Package: {0} Core: {1} Thread:{2}", thread.Parent.Parent.Id, ((ILogicalProcessor)thread.Parent ).Id, ((ILogicalProcessor)thread).Id);
              throw new TestFailureException(string.Format("{0} {1}",TestFailures.BIOSEnabled_Test_Failed, s));
            }
            atleastOneIteration = true;
          }
          return atleastOneIteration;
        }
      }
    }

    [Pvt("/VTx/BiosVTxEnabled", "Determines whether VMX is enabled in or out of SMX")]
    public bool IsBiosVTxEnabled
    {
      get
      {
        using (new Tracer("VTx"))
        {
          return GetBiosVTxEnabled();
        }
      }
    }

    internal bool GetBiosVTxEnabled()
    {
      return GetBiosVTxEnabled(DetectionEngine.ProcessorModel.GetCPUs()[0]);
    }

    /// <summary>
    /// Unlike GetBiosVTxCapable, this path has no DriverLibException handler, so driver errors pass
    /// up as raised.
    /// </summary>
    internal bool GetBiosVTxEnabled(ILogicalProcessor lp)
    {
      if (!CPU.Instance.IsMsrDefined(CPU.MSR_0x3A_IA32_FEATURE_CONTROL))
      {
        throw new TestFailureException(string.Format("Platform does not support MSR = 0x{0:X8}", CPU.MSR_0x3A_IA32_FEATURE_CONTROL));
      }

      ulong val = DetectionEngine.Msr.ReadMsrWithLogicalProcessorAffinity(CPU.MSR_0x3A_IA32_FEATURE_CONTROL, lp);

      // Either VMX bit is enough and the lock bit is not consulted. For example, 0x5 (lock plus
      // bit 2) gives true, and 0x1 gives false.
      return ((val & BIT_OFFSET_VMX_IN_SMX) != 0x0 || (val & BIT_OFFSET_VMX_NO_SMX) != 0x0);

    }
  }
}
