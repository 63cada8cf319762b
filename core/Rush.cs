using System;
using System.Diagnostics;
using System.IO;
using FTPRushCore.Models;
using FTPRushCore.Settings;

namespace FTPRushCore
{
    public enum DeviceOS
    {
        Windows,
        Mac,
        Linux,
        Android,
        Window = Windows,
        MAC = Mac,
        DESKTOP_WIN = Windows,
        DESKTOP_MAC = Mac,
        DESKTOP_LINUX = Linux
    }

    public enum LogFrom
    {
        App,
        Desktop,
        Other,
        Settings,
        UserInterface,
        Protocol,
        Transfer
    }

    public enum LogLevel
    {
        Command,
        Response,
        Status,
        Progress,
        Warning,
        Error,
        Err = Error
    }

    public class LogEventArgs : EventArgs
    {
        public string LogType { get; set; }
        public string LogMsg { get; }
        public LogLevel LogLevel { get; }

        public LogEventArgs(string logType, LogLevel logLevel, string logMsg)
        {
            LogType = logType;
            LogLevel = logLevel;
            LogMsg = logMsg;
        }
    }

    /// <summary>
    /// The answer to IGuiHelper.AskFileExistAction: the chosen action, and whether it holds for the
    /// rest of the run.
    /// </summary>
    public class AskRet
    {
        public bool Always { get; set; }
        public TargetExist TaskExist { get; set; }
    }

    public interface IFileHelper
    {
        string GetSettingFolder();
    }

    /// <summary>
    /// Settings live in a per-user folder: the application data folder plus "FTPRush".
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetSettingFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FTPRush");
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// The core's entry points: the log, the platform, local file helpers and the UI callbacks that
    /// the front end hands in at start.
    /// </summary>
    public static class Rush
    {
        private static readonly object _logLock = new object();

        public static event EventHandler<LogEventArgs> logevent;

        public static DeviceOS DeviceOS { get; } = GetDeviceOS();

        public static IFileHelper FileHelper { get; } = new FileHelper();

        public static IGuiHelper GuiHelper { get; private set; }

        public static IMainWindowHelper MainWindowHelper { get; private set; }

        /// <summary>
        /// Called by the front end at start, before any setting is read.
        /// </summary>
        public static void Initialize(IGuiHelper guiHelper, IMainWindowHelper mainWindowHelper)
        {
            GuiHelper = guiHelper;
            MainWindowHelper = mainWindowHelper;
        }

        /// <summary>
        /// Saves what the core holds: the options and the site tree.
        /// </summary>
        public static void Uninitialize()
        {
            Options.Save();
            SiteManager.Save();
        }

        private static DeviceOS GetDeviceOS()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                case PlatformID.Win32Windows:
                    return DeviceOS.Windows;
                case PlatformID.MacOSX:
                    return DeviceOS.Mac;
                default:
                    // Mono reports macOS as Unix too.
                    return Directory.Exists("/System/Library/CoreServices") ? DeviceOS.Mac : DeviceOS.Linux;
            }
        }

        public static void Log(LogFrom from, LogLevel level, string msg)
        {
            var time = Options.Setting.ShowTimeLog ? DateTime.Now.ToString("HH:mm:ss") + " " : string.Empty;
            var logType = time + "[" + from + "] " + level;
            if (Options.Setting.LogToFile)
                WriteLogFile(logType + "\t" + msg);
            logevent?.Invoke(null, new LogEventArgs(logType, level, msg));
        }

        /// <summary>
        /// Appends a line to the log file; with LimitLogFile on, a file that has reached
        /// LimitLogFileSize MiB is started anew.
        /// </summary>
        private static void WriteLogFile(string line)
        {
            var fileName = Options.Setting.LogFileName;
            if (string.IsNullOrEmpty(fileName))
                return;
            if (!Path.IsPathRooted(fileName))
                fileName = FileHelper.GetSettingFolder() + fileName;
            try
            {
                lock (_logLock)
                {
                    var info = new FileInfo(fileName);
                    bool append = !(Options.Setting.LimitLogFile && info.Exists && info.Length >= Options.Setting.LimitLogFileSize * 1024 * 1024);
                    using (var writer = new StreamWriter(fileName, append))
                    {
                        writer.WriteLine(line);
                    }
                }
            }
            catch (Exception)
            {
                // A log file that cannot be written must not stop the program.
            }
        }

        public static string GetFTPRushVersion()
        {
            return typeof(Rush).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The last segment of a local or remote path: "/a/b/" and "C:\a\b" give "b", "/" gives "/".
        /// </summary>
        public static string GetPathLastPart(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            var trimmed = path.TrimEnd('/', '\\');
            if (trimmed.Length == 0)
                return path.Substring(0, 1);
            return trimmed.Substring(trimmed.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// A directory in the form the panes use: '/' separators and a trailing '/'.
        /// </summary>
        public static string FormatDir(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return dir;
            dir = dir.Replace('\\', '/');
            return dir.EndsWith("/") ? dir : dir + "/";
        }

        /// <summary>
        /// Makes a relative path absolute from the current folder; true when it names an existing
        /// file or folder.
        /// </summary>
        public static bool VerifyLocalPath(ref string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;
            try
            {
                path = Path.GetFullPath(path);
            }
            catch (Exception)
            {
                return false;
            }
            return File.Exists(path) || Directory.Exists(path);
        }

        /// <summary>
        /// Opens a local file or a URL with the program the system associates with it.
        /// </summary>
        public static void OpenFile(string pathOrUrl)
        {
            try
            {
                if (DeviceOS == DeviceOS.Linux)
                    Process.Start("xdg-open", "\"" + pathOrUrl + "\"");
                else
                    Process.Start(new ProcessStartInfo(pathOrUrl) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log(LogFrom.App, LogLevel.Warning, ex.Message);
            }
        }

        public static bool DirectoryExist(string path)
        {
            return Directory.Exists(path);
        }

        public static RushFileInfo DirectoryInfo(string path)
        {
            var info = new DirectoryInfo(path);
            if (!info.Exists)
                return null;
            return new RushFileInfo(info.Name, true, 0, info.LastWriteTime);
        }

        public static RushFileInfo FileInfo(string path)
        {
            var info = new FileInfo(path);
            if (!info.Exists)
                return null;
            return new RushFileInfo(info.Name, false, info.Length, info.LastWriteTime);
        }
    }
}
