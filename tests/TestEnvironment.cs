using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.ViewModels;

// The core keeps global state (settings, the transfer queue), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace FTPRush.Tests
{
    /// <summary>
    /// Points the per-user settings folder at a fresh temporary folder before any test runs.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string ConfigHome { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            ConfigHome = Path.Combine(Path.GetTempPath(), "ftprush-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(ConfigHome, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    
        /// <summary>
        /// A pane's view model made with no SynchronizationContext, so that it raises its events
        /// at once (a Task.Run's Result may run inline on xunit's context).
        /// </summary>
        public static FileViewModel NewModel(bool isLocal)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return new FileViewModel(isLocal, true);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        /// <summary>
        /// A pane logged in to the server, in dir when given.
        /// </summary>
        public static async Task<FileViewModel> Pane(Server server, string dir = null)
        {
            var model = NewModel(server.Protocol == ServerProtocol.Local);
            await model.Login(server);
            if (dir != null)
                await model.ChangeDir(dir);
            return model;
        }
    }
}
