/*
 * Puts the machine into suspend, connected standby or hibernate for a set number of seconds and
 * waits for it to wake. Each entry point first checks that the sleep state is supported, then
 * creates a waitable timer. If the active power scheme has Allow Wake Timers off for the current
 * AC or DC source, it turns the setting on and remembers to turn it off again. It then arms the
 * timer as a relative, resume-capable timer, requests the sleep state and blocks on the timer.
 * Once the try is entered, the finally block keeps the system and display awake, closes the timer
 * and restores the wake-timer setting, whether the sequence succeeded or threw.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Intel.PVT.Common.Exceptions;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Win32.SafeHandles;
using System.Windows.Forms;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    /// <summary>
    /// Holds only static helpers; the two entry points share the power-scheme helpers and the
    /// fields below, and keep all per-call state in locals.
    /// </summary>
    internal class ACPI
    {
        private const string THIS_MODULE = "SysOps";
        internal const int VK_NONAME = 0xFC;
        internal const byte KEYEVENTF_SILENT = 0x0004;

        internal static int ERROR_SUCCESS = 0;
        internal static UInt32 WAIT_INFINITE = 0xFFFFFFFF;
        /// <summary>
        /// Number of 100-nanosecond intervals in one second, the unit that SetWaitableTimer
        /// expects.
        /// </summary>
        internal static long TICKS = 10000000;

        /// <summary>
        /// Return values of WaitForSingleObject. Casting a result to this enum lets the log show
        /// its name, and an unlisted value is logged as its number.
        /// </summary>
        internal enum WAIT_RESULT : uint
        {
            WAIT_ABANDONED = 0x00000080,
            WAIT_OBJECT_0 = 0x00000000,
            WAIT_TIMEOUT = 0x00000102,
            WAIT_FAILED = 0xFFFFFFFF,
        }

        /// <summary>
        /// Called only from the finally blocks, so only for a timer that was created valid. An
        /// invalid timer throws before the try is entered and never reaches here.
        /// </summary>
        private static void Cleanup(ref SafeWaitHandle hTimer)
        {
            using (new Tracer(THIS_MODULE))
            {
                hTimer.Close();
                hTimer.SetHandleAsInvalid();
                hTimer.Dispose();
            }
        }
        /// <summary>
        /// Writes setValue to the Allow Wake Timers setting of the sleep subgroup in the given
        /// scheme, for AC or DC as useAC says. It then re-applies the scheme with
        /// PowerSetActiveScheme so the written value takes effect. Native failures are only logged,
        /// so the result is true unless something throws, and callers take true to mean a restore
        /// is owed.
        /// </summary>
        private static bool SetAllowWakeTimers(IntPtr activeSchemeGuidPtr, bool useAC, uint setValue)
        {
            try
            {

                Guid guidSubGroup = new
                    Guid(Pinvoke.GUID_SLEEP_SUBGROUP);

                Guid guidAllowWakeTimersSettingIndex = new Guid(Pinvoke.GUID_ALLOW_WAKE_TIMERS);
                uint retValue = useAC ?
                    Pinvoke.PowerWriteACValueIndex(IntPtr.Zero, activeSchemeGuidPtr, guidSubGroup, guidAllowWakeTimersSettingIndex, setValue) :
                    Pinvoke.PowerWriteDCValueIndex(IntPtr.Zero, activeSchemeGuidPtr, guidSubGroup, guidAllowWakeTimersSettingIndex, setValue);

                if (retValue != (uint)ERROR_SUCCESS)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    Win32Exception ex = new Win32Exception(lastError);
                    Logger.Write(string.Format("PowerWriteACValueIndex error, {0}, lastError= 0x{1:X}", ex.Message, lastError), THIS_MODULE, 1);
                }

                if (Pinvoke.PowerSetActiveScheme(IntPtr.Zero, activeSchemeGuidPtr) != (uint)ERROR_SUCCESS)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    Win32Exception ex = new Win32Exception(lastError);
                    Logger.Write(string.Format("PowerSetActiveScheme error, {0}, lastError= 0x{1:X}", ex.Message, lastError), THIS_MODULE, 1);
                }            

                return true;
            }

            catch (Exception e)
            {
                Logger.Write(e.Message, THIS_MODULE, 1);
                return false;
            }

        }
        /// <summary>
        /// Returns true only when the Allow Wake Timers value for the current power source reads 0.
        /// usingAC reports which source was checked, based on the AC line status. Any failure is
        /// logged and gives false with usingAC set to true, which makes the caller leave the
        /// setting alone.
        /// </summary>
        private static bool IsAllowWakeTimersDisabled(IntPtr activeSchemeGuidPtr, out bool usingAC)
        {
            IntPtr activeScheme = IntPtr.Zero; ;
            try
            {

                //powerStatus is being read to see whether we are using AC or DC. 
                Pinvoke.SystemPowerStatus powerStatus;
                if (!Pinvoke.GetSystemPowerStatusVal(out powerStatus))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    Win32Exception ex = new Win32Exception(lastError);
                    Logger.Write(string.Format("GetSystemPowerStatus error, {0}, lastError= 0x{1:X}", ex.NativeErrorCode, lastError), THIS_MODULE, 1);

                    throw new Exception("GetSystemPowerStatus() failed");
                }
                // Any line status other than Online is treated as DC.
                usingAC = (powerStatus._ACLineStatus == Pinvoke.ACLineStatus.Online);

                Guid guidSubGroup = new Guid(Pinvoke.GUID_SLEEP_SUBGROUP);
                Guid guidAllowWakeTimersSettingIndex = new Guid(Pinvoke.GUID_ALLOW_WAKE_TIMERS);

                uint setting;
                uint retValue = usingAC ?
                    Pinvoke.PowerReadACValueIndex(IntPtr.Zero, activeSchemeGuidPtr, guidSubGroup, guidAllowWakeTimersSettingIndex, out setting) :
                    Pinvoke.PowerReadDCValueIndex(IntPtr.Zero, activeSchemeGuidPtr, guidSubGroup, guidAllowWakeTimersSettingIndex, out setting);

                if (retValue != (uint)ERROR_SUCCESS)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    Win32Exception ex = new Win32Exception(lastError);
                    Logger.Write(string.Format("PowerReadValueIndex error, {0}, lastError= 0x{1:X}", ex.NativeErrorCode, lastError), THIS_MODULE, 1);
                    throw new Exception(String.Format("{0} failed", usingAC ? "PowerReadACValue" : "PowerReadDCValue"));
                }

                // value == 0 means Allow Wake Timers is disabled
                return setting == 0 ? true : false;
            }

            catch (Exception e)
            {
                Logger.Write(e.Message, THIS_MODULE, 1);
                usingAC = true;
                return false;
            }
            finally
            {
                if (activeScheme != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(activeScheme);
                }
            }

        }
        /// <summary>
        /// Returns the pointer that PowerGetActiveScheme fills with the active scheme's GUID, or
        /// IntPtr.Zero on a failed call or an exception. Callers test for zero and then skip the
        /// wake-timer handling entirely.
        /// </summary>
        private static IntPtr GetActivePowerScheme()
        {
            IntPtr activeSchemeGuidPtr = IntPtr.Zero;
            try
            {
                if (Pinvoke.PowerGetActiveScheme(IntPtr.Zero, ref activeSchemeGuidPtr) != (uint)ERROR_SUCCESS)
                {
                    Win32Exception ex = new Win32Exception(Marshal.GetLastWin32Error());
                    Logger.Write(string.Format("PowerGetActiveScheme() failed, with Error: {0}, {1}", ex.NativeErrorCode, ex.Message), THIS_MODULE, 1);
                    return IntPtr.Zero;
                }

                return activeSchemeGuidPtr;
            }
            catch (Exception)
            {
                activeSchemeGuidPtr = IntPtr.Zero;
                return activeSchemeGuidPtr;
            }
        }
        /// <summary>
        /// Always throws. It logs the Win32 error code and message under funcMsg and raises a
        /// DetectionException wrapping the Win32Exception. Inside the try blocks below, the catch
        /// wraps it once more as an unexpected exception.
        /// </summary>
        private static void ThrowWin32Exception(int lastError, string funcMsg)
        {
            Win32Exception ex = new Win32Exception(lastError);
            string msg = String.Format(funcMsg + " with Error: {0}, {1}",
                ex.NativeErrorCode, ex.Message);
            Logger.Write(msg, THIS_MODULE, 1);
            throw new Intel.PVT.Common.Exceptions.DetectionException(msg, ex);
        }
        /// <summary>
        /// Returns true after the wake timer fires; every failure throws DetectionException. Both
        /// modes make the same Suspend request, and connectedStandby only changes which support
        /// check runs. The support check and timer creation throw directly, while anything inside
        /// the try comes out wrapped with an Unexpected exception message.
        /// </summary>
        internal static bool SuspendTemporary(long nSecs, bool connectedStandby)
        {
            using (new Tracer(THIS_MODULE))
            {
                // First check to see if we can suspend
                // SetSuspendState can cause the machine to go into Hibernate also.

                if (connectedStandby)
                {
                    if (!Pinvoke.IsConnectedStandbySupported())
                    {
                        Logger.Write("ConnectedStandyby is not allowed. System does not support ConnectedStandyby.", THIS_MODULE, 1);
                        throw new DetectionException("ConnectedStandyby is not allowed. System does not support ConnectedStandyby.");
                    }
                }
                else
                {
                    if (!Pinvoke.IsPwrSuspendAllowed())
                    {
                        Logger.Write("Power suspend not allowed. System does not support S3.", THIS_MODULE, 1);
                        throw new DetectionException("Power suspend not allowed. System does not support S3.");
                    }
                }

                // Create the waitable timer
                SafeWaitHandle hTimer = Pinvoke.CreateWaitableTimer(IntPtr.Zero, true, null);
                int lastError = Marshal.GetLastWin32Error();
                // The timer is manual-reset and unnamed, so it stays signaled once it fires and
                // belongs to this call alone. The error read just above belongs to
                // CreateWaitableTimer and is used only if the handle proves invalid.
                if (hTimer == null)
                {
                    throw new DetectionException("CreateWaitableTimer returned null pointer");
                }

                if (hTimer.IsInvalid)
                {
                    // Do not call Cleanup(), hTimer is not valid and can throw an exception if in using block.
                    ThrowWin32Exception(lastError, "CreateWaitableTimer() failed, timer is invalid");
                }

                // These locals sit outside the try so the finally can see whether a restore is
                // owed and which scheme and power source to restore. The defaults mean no restore
                // takes place when the scheme can't be read.
                bool isAllowWakeTimersDisabled = false;
                bool retValueUsingAC = true;
                IntPtr activeSchemeGuidPtr = IntPtr.Zero;
                try
                {
                    activeSchemeGuidPtr = GetActivePowerScheme();

                    // We want to verify if allow wake timers was already disabled
                    if (activeSchemeGuidPtr != IntPtr.Zero && IsAllowWakeTimersDisabled(activeSchemeGuidPtr, out retValueUsingAC))
                    {
                        // Becomes true only when the setting was found off and the enabling write
                        // did not throw, so the finally turns it off again only in that case.
                        isAllowWakeTimersDisabled = SetAllowWakeTimers(activeSchemeGuidPtr, retValueUsingAC, Pinvoke.ENABLE_ALLOW_WAKE_TIMER_INDEX);
                    }

                    // we need to wake from sleep nSecs, so we compute the system time value, in negative number to set a
                    // relative timer of how long it will sleep for in 100 nanosecond intervals.
                    long dueTime = -1 * nSecs * TICKS;

                    // set the wakeup timer.
                    bool timerSet = Pinvoke.SetWaitableTimer(hTimer, ref dueTime, 0, null, IntPtr.Zero, true);
                    // A negative due time is relative: for nSecs = 30, dueTime = -30 * 10,000,000
                    // = -300,000,000 intervals of 100 ns. The last argument asks the timer to
                    // resume the system. A call that succeeds but leaves a non-zero last error is
                    // treated as a timer that is set but cannot wake the machine, and it throws.
                    lastError = Marshal.GetLastWin32Error();
                    if (lastError != 0 && timerSet)
                    {
                        ThrowWin32Exception(lastError, "SetWaitableTimer() can not restore system");
                    }

                    if (!timerSet)
                    {
                        ThrowWin32Exception(lastError, "SetWaitableTimer() returned false");
                    }

                    // Put the system to sleep
                    if (!Application.SetSuspendState(PowerState.Suspend, true, false))
                    {
                        // force is true, so the request goes ahead without polling applications,
                        // and disableWakeEvent is false, so the armed timer can still wake the
                        // machine. A false return means the sleep request was refused.
                        lastError = Marshal.GetLastWin32Error();
                        ThrowWin32Exception(lastError, String.Format("SetSuspendState({0})", PowerState.Suspend));
                    }

                    // Wait for timer to pop
                    UInt32 waitResult = Pinvoke.WaitForSingleObject(hTimer, WAIT_INFINITE);
                    // WaitForSingleObject returns once the timer signals after resume. With no
                    // timeout, only WAIT_FAILED is treated as an error.
                    Logger.Write(String.Format("WaitForSingleObject return = {0}", (WAIT_RESULT)waitResult), THIS_MODULE, (int)System.Diagnostics.EventLogEntryType.Information);
                    if (waitResult == (uint)WAIT_RESULT.WAIT_FAILED)
                    {
                        lastError = Marshal.GetLastWin32Error();
                        ThrowWin32Exception(lastError, "WaitForSingleObject() failed");
                    }
                }
                catch (Exception ex)
                {
                    // Every exception from the try, including the DetectionExceptions from
                    // ThrowWin32Exception, is logged and rethrown wrapped in a new
                    // DetectionException.
                    String msg = String.Format("Unexpected exception: {0}", ex.Message);
                    Logger.Write(msg, THIS_MODULE, 1);
                    throw new DetectionException(msg, ex);
                }
                finally
                {
                    // With ES_CONTINUOUS, the system-required and display-required flags stay in
                    // effect for this thread after the call returns. This stops idle sleep and
                    // display turn-off while the thread runs.
                    Pinvoke.SetThreadExecutionState(Pinvoke.EXECUTION_STATE.ES_SYSTEM_REQUIRED |
                          Pinvoke.EXECUTION_STATE.ES_DISPLAY_REQUIRED | Pinvoke.EXECUTION_STATE.ES_CONTINUOUS);

                    Logger.Write("Returned from wait.  Reset monitor from main thread.", THIS_MODULE, (int)System.Diagnostics.EventLogEntryType.Information);

                    // Cleanup and close the wait handle
                    Cleanup(ref hTimer);
                    // Runs after the timer is closed. It uses the AC or DC choice read before
                    // sleeping, even if the power source changed while the machine was asleep.
                    if (isAllowWakeTimersDisabled)
                    {
                        SetAllowWakeTimers(activeSchemeGuidPtr, retValueUsingAC, Pinvoke.DISABLE_ALLOW_WAKE_TIMER_INDEX);
                    }
                    if (activeSchemeGuidPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(activeSchemeGuidPtr);
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Follows the same sequence as SuspendTemporary but checks only hibernate support and
        /// requests Hibernate. It returns true after waking, or throws DetectionException.
        /// </summary>
        internal static bool HibernateTemporary(long nSecs)
        {
            using (new Tracer(THIS_MODULE))
            {
                // First check to see if we can suspend
                // SetSuspendState can cause the machine to go into Hibernate also.
                if (!Pinvoke.IsPwrHibernateAllowed())
                {
                    Logger.Write("Hibernate not allowed, System does not support hibernate", THIS_MODULE,
                        1);

                    throw new DetectionException("Hibernate not allowed, System does not support hibernate");
                }
                // Create the waitable timer
                SafeWaitHandle hTimer = Pinvoke.CreateWaitableTimer(IntPtr.Zero, true, null);
                int lastError = Marshal.GetLastWin32Error();
                if (hTimer == null)
                {
                    throw new DetectionException("CreateWaitableTimer returned null pointer");
                }

                if (hTimer.IsInvalid)
                {
                    // Do not call Cleanup(), hTimer is not valid and can throw an exception if in using block.
                    ThrowWin32Exception(lastError, "CreateWaitableTimer() failed, timer is invalid");
                }

                bool isAllowWakeTimersDisabled = false;
                bool retValueUsingAC = true;
                IntPtr activeSchemeGuidPtr = IntPtr.Zero;
                try
                {
                    activeSchemeGuidPtr = GetActivePowerScheme();

                    // We want to verify if allow wake timers was already disabled
                    if (activeSchemeGuidPtr != IntPtr.Zero && IsAllowWakeTimersDisabled(activeSchemeGuidPtr, out retValueUsingAC))
                    {
                        isAllowWakeTimersDisabled = SetAllowWakeTimers(activeSchemeGuidPtr, retValueUsingAC, Pinvoke.ENABLE_ALLOW_WAKE_TIMER_INDEX);
                    }

                    // we need to wake from sleep nSecs, so we compute the system time value, in negative number to set a
                    // relative timer of how long it will sleep for in 100 nanosecond intervals.
                    long dueTime = -1 * nSecs * TICKS;

                    // set the wakeup timer.
                    bool timerSet = Pinvoke.SetWaitableTimer(hTimer, ref dueTime, 0, null, IntPtr.Zero, true);
                    lastError = Marshal.GetLastWin32Error();
                    if (lastError != 0 && timerSet)
                    {
                        ThrowWin32Exception(lastError, "SetWaitableTimer() can not restore system");
                    }

                    if (!timerSet)
                    {
                        ThrowWin32Exception(lastError, "SetWaitableTimer() returned false");
                    }

                    // Put the system to sleep
                    if (!Application.SetSuspendState(PowerState.Hibernate, true, false))
                    {
                        // Hibernate writes memory to disk and powers off, and the armed resume
                        // timer is relied on to bring the machine back after nSecs.
                        lastError = Marshal.GetLastWin32Error();
                        ThrowWin32Exception(lastError, String.Format("SetSuspendState({0})", PowerState.Hibernate));
                    }

                    // Wait for timer to pop
                    UInt32 waitResult = Pinvoke.WaitForSingleObject(hTimer, WAIT_INFINITE);
                    Logger.Write(String.Format("WaitForSingleObject return = {0}", (WAIT_RESULT)waitResult), THIS_MODULE, (int)System.Diagnostics.EventLogEntryType.Information);
                    if (waitResult == (uint)WAIT_RESULT.WAIT_FAILED)
                    {
                        lastError = Marshal.GetLastWin32Error();
                        ThrowWin32Exception(lastError, "WaitForSingleObject() failed");
                    }
                }
                catch  (Exception ex)
                {
                    String msg = String.Format("Unexpected exception: {0}", ex.Message);
                    Logger.Write(msg, THIS_MODULE, 1);
                    throw new DetectionException(msg, ex);
                }
                finally
                {
                    Pinvoke.SetThreadExecutionState(Pinvoke.EXECUTION_STATE.ES_SYSTEM_REQUIRED |
                        Pinvoke.EXECUTION_STATE.ES_DISPLAY_REQUIRED | Pinvoke.EXECUTION_STATE.ES_CONTINUOUS);

                    Logger.Write("Returned from wait.  Reset monitor from main thread.", THIS_MODULE, (int)System.Diagnostics.EventLogEntryType.Information);

                    // Cleanup and close the wait handle
                    Cleanup(ref hTimer);
                    // Reached only when the try was entered; a failed support check or an invalid
                    // timer throws before any setting is changed.
                    if (isAllowWakeTimersDisabled)
                    {
                        SetAllowWakeTimers(activeSchemeGuidPtr, retValueUsingAC, Pinvoke.DISABLE_ALLOW_WAKE_TIMER_INDEX);
                    }
                    if (activeSchemeGuidPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(activeSchemeGuidPtr);
                    }
                }
                return true;
            }
        }
    }
}
