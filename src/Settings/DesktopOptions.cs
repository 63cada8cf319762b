/*
 * Holds one process-wide DesktopSettings instance, loaded from JSON by the static constructor on
 * first use of the class and written back by SaveOption. Load can be called again to replace the
 * instance, and any read or parse failure falls back to a fresh DesktopSettings with its
 * constructor defaults.
 */
using Eto.Drawing;
using FTPRushCore;
using Newtonsoft.Json;
using System;
using System.IO;

namespace FTPRushDesktop.Settings
{
    public class DesktopOptions
    {
        public static DesktopSettings DesktopSettings
        {
            get; private set;
        }

        static DesktopOptions()
        {
            Load();
        }

        public static void Load(string settingFile = null)
        {
            // Only an explicitly given file logs failures, so a missing default file on first run
            // quietly yields defaults.
            bool log = settingFile != null;
            if (settingFile == null)
                settingFile = Rush.FileHelper.GetSettingFolder() + "desktop_setting.json";
            else
                Rush.VerifyLocalPath(ref settingFile);
            try {
                using (var stream = new StreamReader(settingFile))
                {
                    DesktopSettings = JsonConvert.DeserializeObject<DesktopSettings>(stream.ReadToEnd());
                    // JSON text of null deserializes to null, so defaults are substituted to keep
                    // the property non-null.
                    if(DesktopSettings == null)
                    {
                        DesktopSettings = new DesktopSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopSettings = new DesktopSettings();
                if (log)
                    Rush.Log(LogFrom.Settings, LogLevel.Warning, ex.Message);
            }
        }


        public static void SaveOption()
        {
            try
            {
                var json = JsonConvert.SerializeObject(DesktopSettings, Newtonsoft.Json.Formatting.Indented);
                // Always writes the default file, even when Load read from another path.
                using (var stream = new StreamWriter(Rush.FileHelper.GetSettingFolder() + "desktop_setting.json"))
                {
                    stream.Write(json);
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Settings, LogLevel.Warning, ex.Message);
            }
        }
    }
}
