using System;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// What the first instance of an application learns when another instance is started.
    /// </summary>
    public class InstanceCallbackEventArgs : EventArgs
    {
        public InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }

        public bool IsFirstInstance { get; private set; }

        public string[] CommandLineArgs { get; private set; }
    }
}
