// Stand-in for SharpSetup.Base, part of the installer framework that loads the prerequisites and can't be had here.
using System;
using System.Collections.Generic;
using SharpSetup.Prerequisites.Base;

namespace SharpSetup.Base
{
    public class MsiException : Exception
    {
        public MsiException(string message)
            : base(message)
        {
        }

        public MsiException(int errorCode)
            : base("Windows Installer error " + errorCode + ".")
        {
        }
    }

    [Flags]
    public enum RestartOptions
    {
        AllowCancel = 1,
        AskBefore = 2,
        AddToRunOnce = 4
    }

    public static class SetupHelper
    {
        /// <summary>Raised by the host when the user cancels the installation.</summary>
        public static event EventHandler<EventArgs> CancelInstallation;

        /// <summary>The last restart asked for; the stand-in records it and restarts nothing.</summary>
        public static RestartOptions? RequestedRestart { get; private set; }

        public static bool Is64BitOperatingSystem()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static void Restart(object sender, RestartOptions options)
        {
            RequestedRestart = options;
        }
    }

    public static class ServiceLocator
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>
        {
            { typeof(IPrerequsiteManagerHooks), PrerequisiteManager.Instance }
        };

        public static T Resolve<T>()
        {
            return (T)services[typeof(T)];
        }
    }
}
