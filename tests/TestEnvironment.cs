using System;
using System.IO;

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
    }
}
