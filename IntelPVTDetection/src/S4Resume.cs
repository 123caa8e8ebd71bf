/*
 * Drives a hibernate or a RapidStart-triggered suspend, then reads resume timings from the power
 * event that the Windows System log records after it, alongside driver queries and WMI memory
 * totals. A suspend property (RapidStartSuspendResume60 or OsHibernateResume60) must run first: it
 * records which path ran, a timestamp taken just before suspending and a success flag, all in
 * static fields. The duration and state getters then call GetReplacementStringFromEventLogFor,
 * which uses RefreshLatestEventLog to find and cache the one Power-Troubleshooter event newer than
 * that timestamp and parses one of its replacement strings as a number. The public getters log
 * failures and rethrow them as TestFailureException, while the boolean probes turn any exception
 * into false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using Intel.PVT.Common.Exceptions;
using Intel.PVT.Detection.Chuck.Platform;
using Intel.PVT.Detection.Platform.PlatformLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection
{
	/// <summary>
	/// All state lives in static fields and the constructor is private, so every caller shares one
	/// suspend record through Instance; a later suspend overwrites what an earlier one stored.
	/// </summary>
	public class S4Resume
	{
		#region Properties
        /// <summary>
        /// Presence is judged only by whether reading the settings throws; the value read is
        /// discarded.
        /// </summary>
        [Pvt("/S4Resume/RapidStartDriverPresent", "Checks to see if RapidStart driver is present")]
        public bool IsRapidStartDriverPresent
        {
            get
            {
                try
                {
                    RapidStartDriverCommunication.GetRapidStartSettings();
                    return true;
                }
                catch (Exception)
                {
                    // Any exception, whatever its cause, reads as "not present".
                    return false;
                }
            }
        }

        /// <summary>
        /// Only bit 0 of the settings decides the result: settings 0x5 give 0x5 &amp; 0x1 = 0x1,
        /// which matches, so true; settings 0x4 give 0x0, so false.
        /// </summary>
        [Pvt("/S4Resume/RapidStartEnabled", "Checks to see if RapidStart OS driver is installed and is enabled")]
        public bool IsRapidStartEnabled
        {
            get
            {
                try
                {
                    return ((RapidStartDriverCommunication.GetRapidStartSettings() & RAPID_START_ENABLE_BIT_MASK) == RAPID_START_ENABLED_SETTING);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A failing driver call reports false rather than an error.
        /// </summary>
        [Pvt("/S4Resume/RapidStartEnabledInBios", "Checks to see if RapidStart is enabled in BIOS")]
        public bool IsRapidStartEnabledInBios
        {
            get
            {
                try
                {
                    return RapidStartDriverCommunication.IsRapidStartEnabledInBios();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike the boolean probes, a driver failure here is logged and surfaces as
        /// TestFailureException, so callers see an error instead of a default value.
        /// </summary>
        [Pvt("/S4Resume/RapidStartSettings", "Returns the RapidStart settings as UInt64")]
        public ulong RapidStartSettings
        {
            get
            {
                try
                {
                    return RapidStartDriverCommunication.GetRapidStartSettings();
                }
                catch(Exception ex)
                {
                    string message = string.Format("Failed to get RapidStart settings: err = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        [Pvt("/S4Resume/RapidStartDelayTimerValue", "Returns RapidStart timer value as UInt64")]
        public ulong RapidStartDelayTimerValue
        {
            get
            {
                try
                {
                    return RapidStartDriverCommunication.GetRapidStartTimerValue();
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get RapidStart timer value: err = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// Forces the settings to the enabled value and the timer to zero, suspends, then puts both
        /// saved values back; any verification or suspend failure is reported as a single
        /// TestFailureException.
        /// </summary>
        [Pvt("/S4Resume/RapidStartSuspendResume_60", "Puts the system into S4 via an immediate RapidStart S3")]
        public bool RapidStartSuspendResume60
        {
            get
            {
                bool settingsSaved = false;
                try
                {
                    // Set before anything can fail, so later event-log reads follow the RapidStart
                    // path even when this suspend does not complete.
                    _wasLatestSuspendRapidStartS4 = true;

                    // Cleared first so that a failure anywhere below leaves the event-log getters
                    // throwing "did not suspend".
                    _didRapidStartSuspendSuccessfully = false;
                    // Both values are saved before they are changed so they can be written back
                    // after resume.
                    _savedRapidStartSettings = RapidStartDriverCommunication.GetRapidStartSettings();
                    _savedRapidStartS4TransitionDelay = RapidStartDriverCommunication.GetRapidStartTimerValue();
                    settingsSaved = true;

                    RapidStartDriverCommunication.SetRapidStartSettings(RAPID_START_ENABLED_SETTING);
                    uint newRapidStartSettings = RapidStartDriverCommunication.GetRapidStartSettings();
                    Logger.Write(string.Format("New RapidStartSettings: {0:X}, should be {1}", newRapidStartSettings, RAPID_START_ENABLED_SETTING), THIS_MODULE, 3);
                    // Each write is read back, so a driver that accepts the call but keeps the old
                    // value stops the test before the suspend.
                    if(newRapidStartSettings != RAPID_START_ENABLED_SETTING)
                        throw new DetectionException("RapidStart settings were not changed");

                    RapidStartDriverCommunication.SetRapidStartTimerValue(RAPID_START_TIMER_VALUE_ZERO);
                    uint newRapidStartTimerValue = RapidStartDriverCommunication.GetRapidStartTimerValue();
                    Logger.Write(string.Format("New RapidStartTimerValue: {0:X}, should be {1}", newRapidStartTimerValue, RAPID_START_TIMER_VALUE_ZERO), THIS_MODULE, 3);
                    if (newRapidStartTimerValue != RAPID_START_TIMER_VALUE_ZERO)
                        throw new DetectionException("RapidStart timer value was not changed");

                    // Taken immediately before suspending, so the power event written on resume is
                    // the only Power-Troubleshooter entry newer than it.
                    _rapidStartSuspendTimeStamp = DateTime.Now;
                    PlatformLib.Instance.AcpiSuspendTemporary(60, false);
                    // Reached only once the suspend call returns without throwing.
                    _didRapidStartSuspendSuccessfully = true;

                    // Restores in reverse order of the changes: timer first, then settings.
                    RapidStartDriverCommunication.SetRapidStartTimerValue(_savedRapidStartS4TransitionDelay);
                    RapidStartDriverCommunication.SetRapidStartSettings(_savedRapidStartSettings);
                    return true;
                }
                catch (Exception)
                {
                    if (settingsSaved)
                    {
                        try
                        {
                            RapidStartDriverCommunication.SetRapidStartTimerValue(_savedRapidStartS4TransitionDelay);
                            RapidStartDriverCommunication.SetRapidStartSettings(_savedRapidStartSettings);
                        }
                        catch (Exception)
                        {
                            Logger.Write("Failed to restore RapidStart settings", THIS_MODULE, 1);
                        }
                    }
                    Logger.Write("RapidStart S4 failed", THIS_MODULE, 1);
                    throw new TestFailureException("RapidStart S4 failed");
                }
            }
        }

        /// <summary>
        /// Sums the three durations, for example BIOS 1200 + driver 800 + hiber read 1500 = 3500
        /// ms; the first getter loads the event and caches it, so the other two reuse the same
        /// entry.
        /// </summary>
        [Pvt("/S4Resume/S4ResumeTimeInMilliSeconds", "Get the driverInitDuration, biosInitDuration, and driverInitDuration, adds them and returns the total resume time in milliseconds")]
        public ulong GetTotalS4ResumeTimeInMilliSeconds
        {
            get
            {
                try
                {
                    return GetBiosInitDuration + GetDriverInitDuration + GetHiberReadDuration;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get the resume time: msg = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// Reads the event string at index BIOS_INIT_DURATION; a missing event, an index beyond the
        /// strings, or non-numeric text all end up as TestFailureException.
        /// </summary>
        [Pvt("/S4Resume/BiosInitDuration", "Get the BiosInitDuration from the latest power event, in milliseconds")]
        public ulong GetBiosInitDuration
        {
            get
            {
                try
                {
                    return GetReplacementStringFromEventLogFor(BIOS_INIT_DURATION);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get BiosInitDuration: msg = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// Same lookup as GetBiosInitDuration, using the DRIVER_INIT_DURATION index.
        /// </summary>
        [Pvt("/S4Resume/DriverInitDuration", "Get the DriverInitDuration from the latest power event, in milliseconds")]
        public ulong GetDriverInitDuration
        {
            get
            {
                try
                {
                    return GetReplacementStringFromEventLogFor(DRIVER_INIT_DURATION);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get DriverInitDuration: msg = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// Same lookup as GetBiosInitDuration, using the HIBER_READ_DURATION index.
        /// </summary>
        [Pvt("/S4Resume/HiberReadDuration", "Get the HiberReadDuration from the latest power event, in milliseconds")]
        public ulong GetHiberReadDuration
        {
            get
            {
                try
                {
                    return GetReplacementStringFromEventLogFor(HIBER_READ_DURATION);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get HiberReadDuration: msg = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// Same lookup, using the EFFECTIVE_STATE index; the state is returned as the raw number
        /// from the event.
        /// </summary>
        [Pvt("/S4Resume/EffectiveState", "Get the EffectiveState from the latest power event")]
        public ulong GetEffectiveState
        {
            get
            {
                try
                {
                    return GetReplacementStringFromEventLogFor(EFFECTIVE_STATE);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get EffectiveState: msg = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// Same lookup, using the TARGET_STATE index.
        /// </summary>
        [Pvt("/S4Resume/TargetState", "Get the TargetState from the latest power event")]
        public ulong GetTargetState
        {
            get
            {
                try
                {
                    return GetReplacementStringFromEventLogFor(TARGET_STATE);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to get TargetState: msg = {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        [Pvt("/S4Resume/HibernateSupported", "Checks if the platform supports S4 hibernate")]
        public bool IsSystemS4Supported
        {
            get
            {
                return Pinvoke.IsPwrHibernateAllowed();
            }
        }

        /// <summary>
        /// Hibernates through the platform library; the success flag and timestamp feed the same
        /// event-log lookup as the RapidStart path.
        /// </summary>
        [Pvt("/S4Resume/OsHibernateResume_60", "Puts the system into S4 via the normal Windows OS hibernate")]
        public bool OsHibernateResume60 
        {
            get
            {
                try
                {
                    // Selects the hibernate event path for the getters, even if the checks below
                    // fail.
                    _wasLatestSuspendRapidStartS4 = false;
                    _didHibernateSuccessfully = false;
                    // Checked before the timestamp is taken, so an unsupported system leaves the
                    // previous hibernate timestamp unchanged.
                    if (!IsSystemS4Supported)
                        throw new DetectionException("System does not support hibernate");

                    // Taken just before hibernating, so only the resume event is newer than it.
                    _hibernateTimeStamp = DateTime.Now;
                    PlatformLib.Instance.AcpiHibernateTemporary(60);
                    _didHibernateSuccessfully = true;

                    return true;
                }
                catch (Exception ex)
                {
                    string message = string.Format("Failed to put the system into hibernate, {0}", ex.Message);
                    Logger.Write(message, THIS_MODULE, 1);
                    throw new TestFailureException(message);
                }
            }
        }

        /// <summary>
        /// The service name and both timing values are handed straight to
        /// AMT.WaitForServiceStarted, and its string result is returned unchanged.
        /// </summary>
        [Pvt("/S4Resume/RapidStartOSServiceRunning", "Checkes whether the RapidStart service is started, if not, waits 1 seconds until it is, else fails.")]
        public string RapidStartOsServiceRunning
        {
            get
            {
                return AMT.WaitForServiceStarted(RAPID_START_SERVICE, 10000, 1000);
            }
        }

        /// <summary>
        /// Sums the capacity of every installed memory module, then converts bytes to whole
        /// megabytes.
        /// </summary>
        [Pvt("/S4Resume/TotalInstalledMemoryInMegaBytes", "Gets the total memory capacity installed in the system, in Megabytes")]
        public ulong TotalInstalledMemoryInMegaBytes
        {
            get
            {
                return BytesToMegabytes(GetTotalMemoryCapacity());
            }
        }

        /// <summary>
        /// Uses the operating system's view of physical memory, which can be lower than
        /// TotalInstalledMemoryInMegaBytes.
        /// </summary>
        [Pvt("/S4Resume/MemoryAvailableToOSInMegaBytes", "Gets the memory available to the OS, in Megabytes")]
        public ulong MemoryAvailableToOsInMegaBytes
        {
            get
            {
                return BytesToMegabytes(GetMemoryAvailableToOperatingSystem());
            }
        }
		#endregion Properties

		#region Private Variables
		/// <summary>
		/// Lock object used only while creating the single instance.
		/// </summary>
		private static object syncRoot = new object();
        private static S4Resume _instance = null;

        //////////////////////////////////////////////////////////////////////////
        // Log module name
        private const string THIS_MODULE = "S4Resume";

        //////////////////////////////////////////////////////////////////////////
        // RapidStart settings saved before "RapidStartSuspendResume60" changes them.
        private static uint _savedRapidStartSettings = 0;

        //////////////////////////////////////////////////////////////////////////
        // RapidStart timer value saved before "RapidStartSuspendResume60" changes it.
        private static uint _savedRapidStartS4TransitionDelay = 0;

        //////////////////////////////////////////////////////////////////////////
        // These two DateTimes are used to get the right event from the powerEvent-log
        private static DateTime _rapidStartSuspendTimeStamp;    // Used on RapidStart-suspend
        private static DateTime _hibernateTimeStamp;            // Used on Hibernate

        /// <summary>
        /// Cached event for each path, reused while it stays newer than that path's timestamp.
        /// </summary>
        private static EventLogEntry _rapidStartEventLogEntry;
        private static EventLogEntry _hibernateEventLogEntry;

        //////////////////////////////////////////////////////////////////////////
        // Used by GetReplacementStringFromEventLogFor() to determine which event
        // log should be used.
        private static bool _wasLatestSuspendRapidStartS4 = false;
        /// <summary>
        /// Set only after the matching suspend call returns; GetReplacementStringFromEventLogFor
        /// refuses to read the event while it is false.
        /// </summary>
        private static bool _didRapidStartSuspendSuccessfully = false;
        private static bool _didHibernateSuccessfully = false;

        /// <summary>
        /// The mask isolates bit 0 and the enabled value is compared against that bit; the same
        /// value is also written as the complete settings word before a RapidStart suspend.
        /// </summary>
        private const uint RAPID_START_ENABLE_BIT_MASK = 0x1;
        private const uint RAPID_START_ENABLED_SETTING = 0x1;
		private const uint RAPID_START_TIMER_VALUE_ZERO = 0x0;

        #region EventLog StringBuilders
        /// <summary>
        /// Positions in EventLogEntry.ReplacementStrings of the power event; each string there is
        /// parsed as an unsigned number.
        /// </summary>
        private const int BIOS_INIT_DURATION = 5;
        private const int DRIVER_INIT_DURATION = 4;
        private const int HIBER_READ_DURATION = 7;
        private const int EFFECTIVE_STATE = 11;
        private const int TARGET_STATE = 10;

        #endregion

        /// <summary>
        /// Service name passed to the wait in RapidStartOsServiceRunning.
        /// </summary>
        private const string RAPID_START_SERVICE = "irstrtsv";
		#endregion Private Variables

        #region Constructor
        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private S4Resume()
        {

        }

        /// <summary>
        /// Creates the object on first use; the second null check inside the lock stops two threads
        /// that both saw null from creating two objects.
        /// </summary>
        public static S4Resume Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new S4Resume();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion Constructor

        #region Power Eventlogs
        /// <summary>
        /// NOTE: DO NOT use this before you know the Event was generated after 'oldTimeStamp'
        /// Iterates through all 'powerEvent'-logs with source "Microsoft-Windows-Power-Troubleshooter"
        /// and returns the latest event which was generated later than 'oldTimeStamp'.
        /// If there are no such events, it throws an exception.
        /// If there are more than 1 such event, it throws an exception.
        /// If there was only 1 such event, it's 'EventLogEntry' is returned.
        /// </summary>
        /// <param name="oldTimeStamp"></param>
        /// <returns></returns>
        private static EventLogEntry GetPowerEventLogEntryWithTimeStampLaterThan(DateTime oldTimeStamp)
        {
            // Get the "System" EventLog
            var logs = EventLog.GetEventLogs();
            // The log is matched by its display name, so a machine whose System log has a
            // different display name fails with DetectionException.
            var powerLog = logs.FirstOrDefault(e => e.LogDisplayName == "System");
            foreach (var log in logs)
                if (log != powerLog)
                    log.Dispose();
            if(powerLog == null)
                throw new DetectionException("ERROR: Failed to get Windows System logs");


            // Every entry in the System log is scanned on each call, keeping only
            // Power-Troubleshooter entries newer than the timestamp, newest first.
            var powerEvents = new List<EventLogEntry>();
            using (powerLog)
            {
                powerEvents.AddRange(
                    from EventLogEntry e in powerLog.Entries
                    where e.Source == "Microsoft-Windows-Power-Troubleshooter" && e.TimeGenerated > oldTimeStamp
                    orderby e.TimeGenerated descending
                    select e);
            }


            // NEVER expect to see case 2, but we check anyway
            if(powerEvents.Count == 1)
            {
                // Exactly one newer entry is accepted; two or more are treated as ambiguous rather
                // than picking the newest.
                return powerEvents[0];
            }
            else if(powerEvents.Count > 1)
            {
                throw new DetectionException("More than 1 EventLogEntry");
            }
            else
            {
                // A plain Exception, not DetectionException, signals "no entry yet";
                // RefreshLatestEventLog retries only on this type.
                throw new Exception();
            }
        }

        /// <summary>
        /// The eventLog that we're looking for should have timestamp LATER than suspendTimestamp.
        /// Retries while no such power event has been written yet.
        /// </summary>
        private void RefreshLatestEventLog()
        {
            // At most 10 attempts one second apart, so the wait for a missing entry is bounded at
            // roughly 10 seconds before giving up.
            const int MAX_EVENTLOG_RETRIES = 10;
            const int RETRY_INTERVAL_IN_MILLISECONDS = 1000;

            // The path follows whichever suspend property ran last, not whichever timestamp is
            // newer.
            if (_wasLatestSuspendRapidStartS4)
            {
                // A timestamp still at DateTime.MinValue means no RapidStart suspend was attempted
                // in this process, so there is no event to look for.
                if(_rapidStartSuspendTimeStamp == DateTime.MinValue)
                    throw new Exception("Not applicable");

                // Check if the stored value is correct
                if( _rapidStartEventLogEntry != null 
                    && _rapidStartEventLogEntry.TimeGenerated > _rapidStartSuspendTimeStamp)
                    return;


                // NOTE: At Davidson, we sometimes had to retry for several10's of seconds to get the EventLog entry
                for(int i = 0; i < MAX_EVENTLOG_RETRIES; i++)
                {
                    try
                    {
                        // A hit is cached, so later getters return early through the freshness
                        // check above.
                        _rapidStartEventLogEntry = GetPowerEventLogEntryWithTimeStampLaterThan(_rapidStartSuspendTimeStamp);
                        return;
                    }
                    catch(DetectionException ex)
                    {
                        // DetectionException (no System log, or more than one candidate) stops the
                        // retries at once and is passed on to the caller.
                        Logger.Write("Error getting event log: " + ex.Message, THIS_MODULE, 1);
                        throw;
                    }
                    catch(Exception)
                    {
                        // Only the "nothing newer yet" case reaches here; the entry may not be
                        // written until some time after resume.
                        Logger.Write("No powerEvent logs later than the RapidStart suspend, waiting 1 second, then trying again", THIS_MODULE, 1);
                        // Wait 1 second and try again
                        Thread.Sleep(RETRY_INTERVAL_IN_MILLISECONDS);
                    }
                }
                // Reached after all 10 attempts found nothing.
                throw new Exception("Failed to get the power event log");
            }
            else
            {
                // Same rules as the RapidStart branch, but keyed to the hibernate timestamp and
                // cache.
                if (_hibernateTimeStamp == DateTime.MinValue)
                    throw new Exception("Not applicable");

                // Check if the stored value is correct
                if (_hibernateEventLogEntry != null && _hibernateEventLogEntry.TimeGenerated > _hibernateTimeStamp)
                    return;


                // NOTE: At Davidson, we sometimes had to retry for several10's of seconds to get the EventLog entry    
                for (int i = 0; i < MAX_EVENTLOG_RETRIES; i++)
                {
                    try
                    {
                        // Cached for reuse by the other getters.
                        _hibernateEventLogEntry = GetPowerEventLogEntryWithTimeStampLaterThan(_hibernateTimeStamp);
                        return;
                    }
                    catch (DetectionException ex)
                    {
                        Logger.Write("Error getting event log: " + ex.Message, THIS_MODULE, 1);
                        throw;
                    }
                    catch (Exception)
                    {
                        Logger.Write("No powerEvent logs later than the hibernate timeStamp, waiting 1 second, then trying again", THIS_MODULE, 1);
                        // Wait 1 second and try again
                        Thread.Sleep(RETRY_INTERVAL_IN_MILLISECONDS);
                    }
                }
                // All retries exhausted without a matching entry.
                throw new Exception("Failed to get the power event log");
            }
        }

        /// <summary>
        /// Based on the power logs, various information can be found, but the
        /// format and the substance of the logs have changed for each generation.
        /// This method uses the logEntries and retrives the stringNumber^th string.
        /// </summary>
        /// <param name="stringNumber"></param>
        /// <returns></returns>
        private ulong GetReplacementStringFromEventLogFor(int stringNumber)
        {
            // Refresh the stored power event log entry
            RefreshLatestEventLog();
            
            // Both the path flag and its success flag must be set; a suspend that threw before
            // completing falls through to the DetectionException below.
            if (_wasLatestSuspendRapidStartS4)
            {
                if (_didRapidStartSuspendSuccessfully)
                {
                    return UInt64.Parse(_rapidStartEventLogEntry.ReplacementStrings[stringNumber]);
                }
            }
            else
            {
                if (_didHibernateSuccessfully)
                {
                    return UInt64.Parse(_hibernateEventLogEntry.ReplacementStrings[stringNumber]);
                }
            }
            // The callers' catch blocks turn this into TestFailureException.
            throw new DetectionException("Not applicable since the system did not suspend");
        }
	    #endregion Power Eventlogs

        #region Physical Memory
        /// <summary>
        /// Adds TotalPhysicalMemory over every Win32_ComputerSystem instance returned; the unboxing
        /// cast expects a UInt64, the type WMI uses for this uint64 property.
        /// </summary>
        private static ulong GetMemoryAvailableToOperatingSystem()
        {
            ulong result = 0;
            using (ManagementObjectSearcher managementObject = new ManagementObjectSearcher(@"root\cimv2", "Select * from Win32_ComputerSystem"))
            {
                foreach (ManagementObject obj in managementObject.Get())
                {
                    result += ((ulong)obj["TotalPhysicalMemory"]);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds Capacity over every Win32_PhysicalMemory module, for example two modules of
        /// 4294967296 bytes each give 8589934592 bytes; no modules give 0.
        /// </summary>
        private static ulong GetTotalMemoryCapacity()
        {
            ulong result = 0;
            using (ManagementObjectSearcher managementObject = new ManagementObjectSearcher(@"root\cimv2", "Select * from Win32_PhysicalMemory"))
            {
                foreach (ManagementObject obj in managementObject.Get())
                {
                    result += ((ulong)obj["Capacity"]);
                }
            }
            return result;
        }

        /// <summary>
        /// Integer division truncates: 8589934592 bytes becomes 8192, and 1572863 bytes becomes 1.
        /// </summary>
        private static ulong BytesToMegabytes(ulong bytes)
        {
            return (bytes / 1024 / 1024);
        }
        #endregion Physical Memory
    }
}
