/*
 * Wraps Windows service control: starting and stopping a named service with waits and completion
 * callbacks, telling whether it is installed or running, changing its start type through the
 * Service Control Manager API, and reading one account's file-system rights on a directory. Every
 * status test turns ServiceController.Status into a string and compares it with strings from
 * Constants, so a status matching neither constant falls through to the method's default return.
 * Errors are handled in three ways: logged and turned into false, rethrown with a
 * ServiceStartFailed message, or handed to a HandleErrorRequest delegate.
 */
using System;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BRADEZO.Utility
{
    public static class ServiceHelper
    {

        /// <summary>
        /// HandleRequest is the completion callback for ServiceRun and ServiceStop;
        /// HandleErrorRequest receives the exception caught by ServiceStop.
        /// </summary>
        public delegate void HandleRequestWithIntArgument(int id);
        public delegate void HandleRequestWithObject(Object sender);
        public delegate void HandleRequestWithBool(bool condition);
        public delegate void HandleRequestWithResult(string result);
        public delegate void HandleRequestWithProcessID(int ProcID);
        public delegate void HandleRequestWithDelegateArgument(HandleRequest arg);
        public delegate void HandleRequest();
        public delegate void HandleErrorRequest(Exception e);

        /// <summary>
        /// Error sink for the two-argument ServiceStop; while it is null a failed stop is swallowed
        /// and only the false return shows it.
        /// </summary>
        public static HandleErrorRequest exceptionStopHandler = null;

        // Constants used for the Win32 API calls
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        /// <summary>
        /// OR-ed with SERVICE_CHANGE_CONFIG in ChangeStartMode to ask for 0x00000003, enough to
        /// read and change the service configuration.
        /// </summary>
        private const uint SERVICE_QUERY_CONFIG = 0x00000001;
        private const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        /// <summary>
        /// Requested on the manager handle; OpenSCManager returns IntPtr.Zero when the caller lacks
        /// these rights, which ChangeStartMode turns into an ExternalException.
        /// </summary>
        private const uint SC_MANAGER_ALL_ACCESS = 0x000F003F;

        ///
        /// ChangeServiceConfig API function
        /// 
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig(
            IntPtr hService,
            UInt32 nServiceType,
            UInt32 nStartType,
            UInt32 nErrorControl,
            String lpBinaryPathName,
            String lpLoadOrderGroup,
            IntPtr lpdwTagId,
            [In] char[] lpDependencies,
            String lpServiceStartName,
            String lpPassword,
            String lpDisplayName);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// EntryPoint with ExactSpelling binds straight to OpenSCManagerW; passing null for both
        /// names opens the local machine's active service database.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);


        /// <summary>
        /// Changes only the start type. Every other field is passed as "no change" or null, so the
        /// binary path, account and dependencies stay as they are. The handles from OpenSCManager
        /// and OpenService are closed on every path.
        /// </summary>
        public static void ChangeStartMode(ServiceController svc, ServiceStartMode mode)
        {
            var scManagerHandle = OpenSCManager(null, null, ServiceHelper.SC_MANAGER_ALL_ACCESS);

            if (scManagerHandle == IntPtr.Zero)
            {
                throw new ExternalException("Open Service Manager Error");
            }

            IntPtr serviceHandle = IntPtr.Zero;
            try
            {
                // Opened inside try so that the finally block still closes the manager handle when
                // this fails or throws.
                serviceHandle = OpenService(
                    scManagerHandle,
                    svc.ServiceName,
                    ServiceHelper.SERVICE_QUERY_CONFIG | ServiceHelper.SERVICE_CHANGE_CONFIG);

                if (serviceHandle == IntPtr.Zero)
                {
                    throw new ExternalException("Open Service Error");
                }

                // Only nStartType carries a value: ServiceStartMode values equal the Win32
                // start-type codes, so Automatic (2), Manual (3) and Disabled (4) pass through the
                // cast unchanged.
                var result = ChangeServiceConfig(
                    serviceHandle,
                    ServiceHelper.SERVICE_NO_CHANGE,
                    (uint)mode,
                    ServiceHelper.SERVICE_NO_CHANGE,
                    null,
                    null,
                    IntPtr.Zero,
                    null,
                    null,
                    null,
                    null);

                if (result == false)
                {
                    // SetLastError = true on the import makes the marshaler save the error code
                    // right after ChangeServiceConfig, so reading it here gives that call's
                    // failure reason.
                    int nError = Marshal.GetLastWin32Error();
                    var win32Exception = new Win32Exception(nError);
                    throw new ExternalException("Could not change service start type: "
                        + win32Exception.Message);
                }
            }
            finally
            {
                // serviceHandle starts as IntPtr.Zero, so when OpenService failed only the manager
                // handle is closed.
                if (serviceHandle != IntPtr.Zero)
                    CloseServiceHandle(serviceHandle);
                CloseServiceHandle(scManagerHandle);
            }
        }

        public static bool IsServiceActive(string serviceName)
        {
            try
            {
                // With only ServiceName set, the controller reads that service on the local
                // machine; for a name that is not installed, reading Status throws
                // InvalidOperationException, which the catch turns into false.
                using (ServiceController service = new ServiceController())
                {
                    service.ServiceName = serviceName;
                    string status = service.Status.ToString();

                    // True only on an exact match with the running constant; every other status
                    // also ends at the final false.
                    if (status == Constants.serviceStatusRunning)
                    {
                        return (true);
                    }
                    else
                            if (status == Constants.serviceStatusStopped)
                    {
                        return (false);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message.ToString());
            }
            return (false);
        }

        public static bool ServiceRun(string serviceName, HandleRequest request)
        {
            try
            {
                using (ServiceController serviceToStart = new ServiceController())
                {
                    serviceToStart.ServiceName = serviceName;
                    string status = serviceToStart.Status.ToString();

                    // Only a stopped service is started; a running or pending one skips the start,
                    // and the method returns false without invoking request.
                    if (status == Constants.serviceStatusStopped)
                    {
                        serviceToStart.Start();
                        // serviceruntimeout counts seconds; if the service is not Running by then,
                        // WaitForStatus throws a timeout exception that the catch turns into
                        // ServiceStartFailed.
                        TimeSpan timeout = new TimeSpan(0, 0, Constants.serviceruntimeout);
                        serviceToStart.WaitForStatus(ServiceControllerStatus.Running, timeout);

                        // request runs only after the service reached Running, and inside the try,
                        // so an exception from it is also reported as a start failure.
                        if (request != null)
                            request.Invoke();

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message.ToString());
                Exception exc = e;
                // Every failure is rethrown with a message starting ServiceStartFailed, e.g.
                // ServiceStartFailed:<Spooler> for serviceName Spooler; an exception already
                // carrying that prefix is rethrown as it is.
                if (!e.Message.StartsWith("ServiceStartFailed"))
                    exc = new Exception("ServiceStartFailed:<" + serviceName + ">");
                throw exc;
            }
            return (false);
        }

        public static bool ServiceStop(string serviceName, HandleRequest request)
        {

            try
            {
                using (ServiceController serviceToStop = new ServiceController())
                {
                    serviceToStop.ServiceName = serviceName;
                    string status = serviceToStop.Status.ToString();

                    // Returns true only when this call actually stopped a running service; a
                    // stopped or pending one gives false with no callback.
                    if (status == Constants.serviceStatusRunning)
                    {
                        serviceToStop.Stop();
                        // No timeout is passed, so this waits until the service reports Stopped,
                        // for however long that takes.
                        serviceToStop.WaitForStatus(ServiceControllerStatus.Stopped);

                        if (request != null)
                            request.Invoke();

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown; without a handler the caller sees only false.
                if (exceptionStopHandler != null)
                    exceptionStopHandler.Invoke(e);
            }
            return (false);
        }

        public static bool ServiceStop(string serviceName, HandleRequest request, HandleErrorRequest exceptionDelHandler)
        {
            try
            {
                using (ServiceController serviceToStop = new ServiceController())
                {
                    serviceToStop.ServiceName = serviceName;
                    string status = serviceToStop.Status.ToString();

                    // Unlike the two-argument overload, a service that is not running still
                    // reaches return true, so true here means no error occurred rather than that a
                    // stop was done.
                    if (status == Constants.serviceStatusRunning)
                    {
                        serviceToStop.Stop();
                        serviceToStop.WaitForStatus(ServiceControllerStatus.Stopped);

                        if (request != null)
                            request.Invoke();
                    }

                    return (true);
                }
            }
            catch (Exception e)
            {
                // Errors go to the caller's own handler instead of the static
                // exceptionStopHandler.
                if (exceptionDelHandler != null)
                    exceptionDelHandler.Invoke(e);
            }
            return (false);
        }

        public static bool CheckServiceInstalled(string servicename)
        {
            ServiceController controller = new ServiceController();
            try
            {
                controller.ServiceName = servicename;
                string status = controller.Status.ToString();
                // A missing service throws InvalidOperationException when Status is read and so
                // returns false, as does any status matching neither constant.
                if (status == Constants.serviceStatusRunning || status == Constants.serviceStatusStopped)
                {
                    return (true);
                }
            }
            catch (InvalidOperationException io)
            {
                System.Diagnostics.Debug.WriteLine(io.Message.ToString());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message.ToString());
            }
            finally
            {
                // Dispose runs after the return value is chosen, on both the true and the false
                // path.
                controller.Dispose();
            }
            return (false);
        }

        public static FileSystemRights GetAllRulesForDirAndUser(string path, string NtAccountName)
        {

            // An ArgumentException with an empty message means the directory is missing; the
            // IOException at the end means no rule names the account, so callers can tell the two
            // apart only by type.
            if (Directory.Exists(path) == false)
            {
                throw new ArgumentException(string.Empty);
            }
            var info = new DirectoryInfo(path);
            DirectorySecurity directorySecurity = info.GetAccessControl(AccessControlSections.Access);
            AuthorizationRuleCollection directoryCollectionRules = directorySecurity.GetAccessRules(true, true, typeof(NTAccount));

            // This SID view is only written to debug output below and has no part in the result.
            AuthorizationRuleCollection directorySIDCollectionRules = directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));

            foreach (AuthorizationRule rule in directorySIDCollectionRules)
            {
                Debug.WriteLine(rule.IdentityReference.Value);
            }

            Debug.WriteLine("For NTAccount:");
            foreach (AuthorizationRule rule in directoryCollectionRules)
            {
                Debug.WriteLine(rule.IdentityReference.Value);

                if (rule.IdentityReference.Value.Equals(NtAccountName, StringComparison.CurrentCultureIgnoreCase))
                {
                    FileSystemRights rights = ((FileSystemAccessRule)rule).FileSystemRights;

                    if ((((FileSystemAccessRule)rule).FileSystemRights & FileSystemRights.WriteData) > 0)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("{0} has write access to {1}", NtAccountName, path));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("{0} does not have write access to {1}", NtAccountName, path));
                    }

                    // These bit tests only feed debug output. FileSystemRights.Read combines
                    // ReadData, ReadAttributes, ReadExtendedAttributes and ReadPermissions, so its
                    // test is true if any one of those bits is present, e.g. a rule granting only
                    // ReadPermissions.
                    if ((((FileSystemAccessRule)rule).FileSystemRights & FileSystemRights.ReadData) > 0)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("{0} has ReadData access to {1}", NtAccountName, path));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("{0} does not have ReadData access to {1}", NtAccountName, path));
                    }

                    if ((((FileSystemAccessRule)rule).FileSystemRights & FileSystemRights.Read) > 0)
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("{0} has Read access to {1}", NtAccountName, path));
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("{0} does not have Read access to {1}", NtAccountName, path));
                    }

                    return rights;
                }
            }
            throw new IOException(string.Empty);
        }
    }

}
