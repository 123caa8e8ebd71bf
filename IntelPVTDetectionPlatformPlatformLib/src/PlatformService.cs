/*
 * Finds Windows services or device drivers by a name pattern, reports their status and can poll
 * until one is running. Lookups go through FindService, which takes the first controller whose
 * service name matches, and statuses come back as strings. Polling reloads the status with Refresh
 * each round, because a ServiceController keeps the value it last read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Intel.PVT.Detection.Platform.PlatformLib
{
    public class PlatformService
    {
        private const string THIS_MODULE = "PlatformService";

        public enum ServiceType
        {
            Service,
            DeviceDriver,
            /// <summary>Another name for DeviceDriver.</summary>
            Driver = DeviceDriver,
            /// <summary>Another name for DeviceDriver (kernel-mode drivers).</summary>
            KernelMode = DeviceDriver,
            /// <summary>Another name for Service (Win32 services).</summary>
            Win32Service = Service,
        };

        /// <summary>
        /// Waits until the service has started or the maxWait time has elapsed. Will sleep in waitTime msec intervals.
        /// If the service has already been started, this function will return right away.
        /// </summary>
        /// <param name="svcName">Friendly name of the service/driver</param>
        public static string WaitForServiceStarted(string svcName, ulong maxWait, ulong waitTime)
        {
            // Searches services only, never drivers. maxWait and waitTime are in milliseconds, and
            // the result is the final status name or "Service not found", which differs from the
            // not-found text of GetServiceStatus.
            var svc = FindService(svcName, ServiceType.Service);
            if (svc == null)
            {
                Logger.Write("Service not found: " + svcName, THIS_MODULE, (int)Severity.Warning);
                return "Service not found";
            }
            if (svc.Status == ServiceControllerStatus.Running)
            {
                Logger.Write("Service already running: " + svcName, THIS_MODULE, (int)Severity.Warning);
                return ServiceControllerStatus.Running.ToString();
            }
            var count = Pinvoke.GetTickCount64();
            Logger.Write("First Tick: " + count + ",  maxWait: " + maxWait, THIS_MODULE, (int)Severity.Warning);
            // Deadline in tick counts. Example: a first tick of 1000 and maxWait 5000 give 6000.
            // With waitTime 1000 the loop sleeps about five or six times, because the deadline is
            // checked before each sleep and the last sleep can run past it by up to waitTime.
            var maxCount = count + maxWait;
            ulong waitCount = 0;
            Logger.Write("Max wait time: " + maxCount + ",  status: " + svc.Status, THIS_MODULE, (int)Severity.Warning);
            while ((svc.Status != ServiceControllerStatus.Running) && (count <= maxCount))
            {
                Thread.Sleep((int)waitTime);
                // Without this the cached status never changes, and the loop runs until the
                // deadline.
                svc.Refresh();
                waitCount += waitTime;
                Logger.Write("Wait time: " + waitCount + ",  status: " + svc.Status, THIS_MODULE, (int)Severity.Warning);
                count = Pinvoke.GetTickCount64();
                Logger.Write("New tick count: " + count + ",  status: " + svc.Status, THIS_MODULE, (int)Severity.Warning);
            }
            Logger.Write(string.Format("After waiting for {0} milliseconds, service {1} status is {2}.", maxWait, svc.ServiceName, svc.Status), THIS_MODULE, (int)Severity.Warning);
            return svc.Status.ToString();
        }
        #region Static Methods
        /// <summary>
        /// Returns the status of the service or driver marked by the service name passed in.
        /// </summary>
        /// <param name="svcName">FriendlyName for the service</param>
        /// <returns>Status of the service or driver</returns>
        public static string GetServiceStatus(string svcName, ServiceType svcType)
        {
            string rtnStatus;   // Returned service/driver status
            ServiceController svc;
            svc = FindService(svcName, svcType);

            if (svc == null)
            {
                Logger.Write("GetServiceStatus(" + svcName + "): Service not found.", THIS_MODULE, (int)Severity.Warning);
                rtnStatus = "Service or driver not found.";
                return rtnStatus;
            }
            rtnStatus = svc.Status.ToString();
            Logger.Write("GetServiceStatus(" + svcName + "): status == " + rtnStatus, THIS_MODULE, (int)Severity.Warning);
            return (rtnStatus);
        }

        public static ServiceController FindService(string drvSvcName, ServiceType svcType)
        {
            // The name is used as a regular expression, lowercased like each ServiceName, and may
            // match anywhere in it, so "wlan" finds "wlansvc". Characters such as '.' and '*' keep
            // their regex meaning, and display names are not searched.
            Regex exp = new Regex(drvSvcName.ToLower());
            // Takes the first match in the order the system lists controllers; null when nothing
            // matches.
            ServiceController svc = GetSvcs(svcType).FirstOrDefault(s => exp.Match(s.ServiceName.ToLower()).Success);
            if (svc == null)
            {
                Logger.Write("Service named: " + drvSvcName + " , type: " + svcType + "not found.  Dumping detected services.");
            }
            return svc;
        }

        private static IEnumerable<ServiceController> GetSvcs(ServiceType svcType)
        {
            // DeviceDriver reads from GetDevices; every other value reads from GetServices.
            return svcType == ServiceType.DeviceDriver ? ServiceController.GetDevices() : ServiceController.GetServices();
        }

        public static IList<ServiceController> FindServices(Func<ServiceController, bool> predicate, ServiceType svcType)
        {
            // Unlike FindService, this returns every match, and an empty list when there are none.
            var serviceList = GetSvcs(svcType).Where(predicate).ToList();
            return serviceList;
        }

        public static void LogDetectedServices(IEnumerable<ServiceController> svcs)
        {
            // ToList runs the query so that each formatted line is written at Debug level.
            svcs.Select(s =>
                string.Format("ServiceName: {0}, FriendlyName: {1}, ServiceType: {2}, Status: {3}",
                s.ServiceName, s.DisplayName, s.ServiceType, s.Status)).ToList()
                .ForEach(item => Logger.Write(item, THIS_MODULE, (int)Severity.Debug));
        }

        public static TimeSpan GetUpTime()
        {
            // Treats the tick count as milliseconds.
            return TimeSpan.FromMilliseconds(Pinvoke.GetTickCount64());
        }
        #endregion
    }
}
