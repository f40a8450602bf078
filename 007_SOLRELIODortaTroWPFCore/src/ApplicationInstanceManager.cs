using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using MVScheduler;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Keeps one instance of an application per machine (the MV application, the MV scheduler). The
    /// first process to ask for a name owns it: a named event that later instances set, and an IPC
    /// channel through which they hand their command line to the owner's InstanceProxy. The owner's
    /// callback then runs on a pool thread.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        // Names this process owns; asking again for one of them from the same process succeeds.
        private static readonly List<string> _OwnedNames = new List<string>();

        public static bool CreateSingleInstance(string name, EventHandler<InstanceCallbackEventArgs> callback)
        {
            lock (_OwnedNames)
            {
                if (_OwnedNames.Contains(name))
                    return true;

                EventWaitHandle eventWaitHandle = null;
                string eventName = string.Format("{0}-{1}", Environment.MachineName, name);

                InstanceProxy.IsFirstInstance = false;
                InstanceProxy.CommandLineArgs = Environment.GetCommandLineArgs();

                try
                {
                    eventWaitHandle = EventWaitHandle.OpenExisting(eventName);
                }
                catch
                {
                    InstanceProxy.IsFirstInstance = true;
                }

                if (InstanceProxy.IsFirstInstance)
                {
                    eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                    ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, WaitOrTimerCallback, callback, Timeout.Infinite, false);
                    RegisterRemoteType(name);
                    _OwnedNames.Add(name);
                }
                else
                {
                    UpdateRemoteObject(name);
                    eventWaitHandle.Set();
                }
                return InstanceProxy.IsFirstInstance;
            }
        }

        private static void RegisterRemoteType(string uri)
        {
            IpcServerChannel serverChannel = new IpcServerChannel(Environment.MachineName + uri);
            ChannelServices.RegisterChannel(serverChannel, true);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(InstanceProxy), uri, WellKnownObjectMode.Singleton);
        }

        private static void UpdateRemoteObject(string uri)
        {
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, true);
            InstanceProxy proxy = Activator.GetObject(typeof(InstanceProxy),
                string.Format("ipc://{0}{1}/{1}", Environment.MachineName, uri)) as InstanceProxy;
            if (proxy != null)
                proxy.SetCommandLineArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs);
            ChannelServices.UnregisterChannel(clientChannel);
        }

        private static void WaitOrTimerCallback(object state, bool timedOut)
        {
            EventHandler<InstanceCallbackEventArgs> callback = state as EventHandler<InstanceCallbackEventArgs>;
            if (callback == null)
                return;
            callback(state, new InstanceCallbackEventArgs(InstanceProxy.IsFirstInstance, InstanceProxy.CommandLineArgs));
        }
    }
}
