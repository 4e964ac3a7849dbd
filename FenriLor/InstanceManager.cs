using System;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Windows.Forms;

namespace FenriLor
{
    /*Instance manager for the running app*/
     class InstanceManager
    {
        private static string InstanceName =
           @"WelsaRix IP Printer.exe_{505445B8-E9BE-4166-A966-8F6B08DD8844}";
        private static string IpcServerName =
           @"WelsaRix IP Printer.exe_{505445B8-E9BE-4166-A966-8F6B08DD8844}_Server";
        private static string IpcClientName =
           @"WelsaRix IP Printer.exe_{505445B8-E9BE-4166-A966-8F6B08DD8844}_Client";



        /// <summary>
        /// Check whether another instance of the application is already running
        /// </summary>
        public static bool IsApplicationInstanceAlreadyRunning(out EventWaitHandle eventWaitHandle)
        {
            eventWaitHandle = null;
            bool alreadyCreated = false;

            try
            {
                // Trying to open event handle
                eventWaitHandle = EventWaitHandle.OpenExisting(InstanceName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Event handle wasn't opened, we can create new event handle
                alreadyCreated = true;
            }

            if (alreadyCreated)
            {
                // Here we successfully created new event handle, so there is no already running instance
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, InstanceName);

                return false;
            }

            // Event handle already created
            return true;
        }

        /// <summary>
        /// Start a IPC server
        /// </summary>
        public static void StartIpcServer()
        {
            IpcChannel ipcChannel = CreateIpcChannel(IpcServerName);
            ChannelServices.RegisterChannel(ipcChannel);

            // Register public IPC service
            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(ControllerObject), "RemoteService", WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Send Command line instruction to the running instance
        /// </summary>
        public static void SendValueToRunningInstance(string value)
        {
            // Create temporary IPC channel
            IpcChannel ipcChannel = CreateIpcChannel(IpcClientName);
            ChannelServices.RegisterChannel(ipcChannel);

            // Get remote object from already running instance
            ControllerObject remoteService = (ControllerObject)Activator.GetObject(
                   typeof(ControllerObject), "ipc://" + IpcServerName + "/RemoteService");
            if (remoteService == null)
            {
                MessageBox.Show("server not found");
                return;
            }
            // Transfer value to running instance.
            // Print command will be executed in address space of running instance.
            remoteService.ProcessArgument(value);

        }

        private static IpcChannel CreateIpcChannel(string portName)
        {
            IDictionary properties = new Hashtable();
            properties["portName"] = portName;
            properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

            return new IpcChannel(properties, new BinaryClientFormatterSinkProvider(), serverProvider);
        }
    }
}
