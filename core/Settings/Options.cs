using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using FTPRushCore.Models;
using Newtonsoft.Json;

namespace FTPRushCore.Settings
{
    public enum SizeType
    {
        Byte,
        Binary,
        Decimal
    }

    /// <summary>
    /// The texts of one language; a key the file lacks shows its own name.
    /// </summary>
    public class LangTable
    {
        private readonly Dictionary<L, string> _texts;

        public LangTable(Dictionary<L, string> texts)
        {
            _texts = texts;
        }

        public string this[L key] => _texts.TryGetValue(key, out var text) ? text : key.ToString();
    }

    /// <summary>
    /// The persisted settings (setting.json in the settings folder).
    /// </summary>
    public class OptionSetting : INotifyPropertyChanged
    {
        private bool _preserveTimeStamps;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Lang { get; set; } = "English";
        public bool FirstActive { get; set; } = true;
        public bool FirstIsLocal { get; set; } = true;
        public bool SecondIsLocal { get; set; }
        public List<string> LastConnectServerNameList { get; } = new List<string>();
        public ServerProtocol LastQuickConnectProtocol { get; set; } = ServerProtocol.FTP;
        public int LastQuickConnectProxyServerIndex { get; set; }
        public bool PreserveTimeStamps
        {
            get { return _preserveTimeStamps; }
            set
            {
                if (_preserveTimeStamps == value)
                    return;
                _preserveTimeStamps = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PreserveTimeStamps)));
            }
        }
        public bool ShowDetailLog { get; set; }

        /// <summary>Seconds.</summary>
        public int ConnectionTimeOut { get; set; } = 30;
        /// <summary>Seconds.</summary>
        public int DataConnectionTimeOut { get; set; } = 30;
        public int ConnectionRetryNum { get; set; } = 3;
        /// <summary>Seconds between retries.</summary>
        public int ConnectionDelay { get; set; } = 5;

        public List<Proxy> ProxyServers { get; set; } = new List<Proxy>();
        /// <summary>
        /// The default proxy: 0 none, k the k-th of ProxyServers (1-based).
        /// </summary>
        public int ProxyServerIndex { get; set; }
        public bool ByPassLocalAddress { get; set; } = true;

        public int TransferMaxNum { get; set; } = 2;
        /// <summary>KB.</summary>
        public int DefaultTransferBuffer { get; set; } = 256;
        /// <summary>KB.</summary>
        public int MaxTransferBuffer { get; set; } = 4096;
        /// <summary>KB.</summary>
        public int MinimumTransferBuffer { get; set; } = 32;
        /// <summary>KB/s, 0 = no limit.</summary>
        public int ServerToLocalSpeedLimit { get; set; }
        public int LocalToServerSpeedLimit { get; set; }
        public int ServerToServerSpeedLimit { get; set; }

        /// <summary>
        /// Indexed by TargetPosition.
        /// </summary>
        public TargetExistRule[] TargetExistRules { get; set; } =
        {
            new TargetExistRule { TargetIsSmaller = TargetExist.Ask, TargetIsSame = TargetExist.Ask, TargetIsLarger = TargetExist.Ask },
            new TargetExistRule { TargetIsSmaller = TargetExist.Ask, TargetIsSame = TargetExist.Ask, TargetIsLarger = TargetExist.Ask },
            new TargetExistRule { TargetIsSmaller = TargetExist.Ask, TargetIsSame = TargetExist.Ask, TargetIsLarger = TargetExist.Ask }
        };

        public List<RushFileFilter> FileFilters { get; set; } = new List<RushFileFilter>();
        public List<BookMark> BookMarks { get; } = new List<BookMark>();
        public List<SFTPKeyFile> SFTPKeyFiles { get; } = new List<SFTPKeyFile>();
        public SizeType SizeType { get; set; } = SizeType.Binary;

        public bool ShowTimeLog { get; set; } = true;
        public bool LogToFile { get; set; }
        public bool LimitLogFile { get; set; } = true;
        /// <summary>
        /// A relative name is taken from the settings folder.
        /// </summary>
        public string LogFileName { get; set; } = "ftprush.log";
        /// <summary>MiB.</summary>
        public long LimitLogFileSize { get; set; } = 1024;

        public bool ProxyOnData { get; set; } = true;
        public bool SSLOnData { get; set; } = true;
        public bool DirectFXP { get; set; }
        public bool SSLOnFXP { get; set; }
        /// <summary>0 Auto, 1 LIST, 2 STAT, 3 NLST.</summary>
        public int FTPListCommand { get; set; }
        /// <summary>The FTP options page's parser index less one: -1 Legacy, 0 Auto, 1 Machine...</summary>
        public int FTPListParser { get; set; }
        /// <summary>0 Auto, 1 PASV, 2 PORT.</summary>
        public int FTPDataTransferMode { get; set; }
        /// <summary>Code page, 0 = Auto.</summary>
        public int FTPCharset { get; set; }
    }

    /// <summary>
    /// The global settings and the language table.
    /// </summary>
    public static class Options
    {
        private const string SettingFile = "setting.json";

        public static OptionSetting Setting { get; private set; }

        public static LangTable Lang { get; private set; }

        static Options()
        {
            Load();
            LoadLang(Setting.Lang);
        }

        /// <summary>
        /// The language files shipped in the Lang folder beside the core.
        /// </summary>
        public static List<string> LangList
        {
            get
            {
                if (!Directory.Exists(LangFolder))
                    return new List<string>();
                return Directory.GetFiles(LangFolder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
            }
        }

        private static string LangFolder =>
            Path.Combine(Path.GetDirectoryName(new Uri(typeof(Options).Assembly.CodeBase).LocalPath), "Lang");

        /// <summary>
        /// Loads a language file and makes it the setting; an unknown language keeps the current
        /// texts.
        /// </summary>
        public static void LoadLang(string lang)
        {
            try
            {
                var texts = JsonConvert.DeserializeObject<Dictionary<L, string>>(File.ReadAllText(Path.Combine(LangFolder, lang + ".json")));
                Lang = new LangTable(texts);
                Setting.Lang = lang;
            }
            catch (Exception ex)
            {
                if (Lang == null)
                    Lang = new LangTable(new Dictionary<L, string>());
                Rush.Log(LogFrom.Settings, LogLevel.Warning, ex.Message);
            }
        }

        /// <summary>
        /// Reads setting.json; a missing, empty or broken file gives the defaults and a warning.
        /// </summary>
        public static void Load()
        {
            string warning = null;
            OptionSetting setting = null;
            try
            {
                setting = JsonConvert.DeserializeObject<OptionSetting>(File.ReadAllText(Rush.FileHelper.GetSettingFolder() + SettingFile));
                if (setting == null)
                    warning = SettingFile + ": empty";
            }
            catch (Exception ex)
            {
                warning = ex.Message;
            }
            Setting = setting ?? new OptionSetting();
            if (warning != null)
                Rush.Log(LogFrom.Settings, LogLevel.Warning, warning);
        }

        public static void Save()
        {
            try
            {
                File.WriteAllText(Rush.FileHelper.GetSettingFolder() + SettingFile, JsonConvert.SerializeObject(Setting, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Settings, LogLevel.Warning, ex.Message);
            }
        }
    }
}
