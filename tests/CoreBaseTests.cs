/*
 * Checks the core settings, the language file, byte formatting and file logging against the shared
 * static Options.Setting. Tests change that global object directly and put back what they change,
 * in finally blocks or at the end; Dispose puts back the Setting instance itself, since
 * Options.Load swaps in a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using Xunit;

namespace FTPRush.Tests
{
    public class CoreBaseTests : IDisposable
    {
        /// <summary>
        /// Taken when xUnit builds the class for each test, so Dispose restores the instance that
        /// was current when that test began.
        /// </summary>
        readonly OptionSetting _setting = Options.Setting;

        /// <summary>Options.Load replaces Options.Setting; the one the desktop tests' form is bound to comes back.</summary>
        public void Dispose() => typeof(Options).GetProperty(nameof(Options.Setting)).SetValue(null, _setting);

        /// <summary>
        /// The name is appended by plain concatenation, so GetSettingFolder has to return a path
        /// that ends in a separator.
        /// </summary>
        private static string SettingFile => Rush.FileHelper.GetSettingFolder() + "setting.json";

        [Fact]
        public void SettingsRoundTripThroughTheFile()
        {
            Options.Setting.TransferMaxNum = 7;
            Options.Setting.BookMarks.Add(new BookMark { Name = "tmp", Path = "/tmp/" });
            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsLarger = TargetExist.Skip;
            Options.Save();
            // Changed after saving, so a 7 read back can only have come from the file.
            Options.Setting.TransferMaxNum = 1;

            Options.Load();

            Assert.Equal(7, Options.Setting.TransferMaxNum);
            Assert.Contains(Options.Setting.BookMarks, b => b.Path == "/tmp/");
            Assert.Equal(TargetExist.Skip, Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsLarger);
            // Clears every bookmark and saves again, so later loads do not pick up the tmp entry.
            Options.Setting.BookMarks.Clear();
            Options.Save();
        }

        /// <summary>
        /// Both unparsable text and the JSON literal null must make Load fall back to defaults and
        /// log a warning.
        /// </summary>
        [Theory]
        [InlineData("{ broken")]
        [InlineData("null")]
        public void BrokenSettingsFileGivesDefaultsAndAWarning(string content)
        {
            File.WriteAllText(SettingFile, content);
            var warnings = new List<string>();
            void OnLog(object s, LogEventArgs e)
            {
                if (e.LogLevel == LogLevel.Warning)
                    warnings.Add(e.LogMsg);
            }
            // The handler is subscribed only around Load; it and the broken file are removed in
            // finally, even if Load throws.
            Rush.logevent += OnLog;
            try
            {
                Options.Load();
            }
            finally
            {
                Rush.logevent -= OnLog;
                File.Delete(SettingFile);
            }
            Assert.Equal(new OptionSetting().TransferMaxNum, Options.Setting.TransferMaxNum);
            Assert.Equal(3, Options.Setting.TargetExistRules.Length);
            Assert.NotEmpty(warnings);
        }

        [Fact]
        public void LanguageFileHasATextForEveryKey()
        {
            Assert.Contains("English", Options.LangList);
            var file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Lang", "English.json");
            // A key missing from the file makes texts[key] throw, which fails the test just as an
            // empty text does.
            var texts = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<L, string>>(File.ReadAllText(file));
            foreach (L key in System.Enum.GetValues(typeof(L)))
                Assert.False(string.IsNullOrEmpty(texts[key]), key.ToString());
            Options.LoadLang("English");
            Assert.Equal(texts[L.Lang_0], Options.Lang[L.Lang_0]);
            Assert.Equal("English", Options.Setting.Lang);
        }

        /// <summary>
        /// 1536 bytes is 1536 / 1024 = 1.5 KB in binary units, and 1,500,000 bytes is 1.5 MB in
        /// decimal units; the expected strings use comma grouping and a dot as decimal point.
        /// </summary>
        [Theory]
        [InlineData(SizeType.Byte, 1536L, "1,536 B")]
        [InlineData(SizeType.Binary, 1536L, "1.5 KB")]
        [InlineData(SizeType.Decimal, 1500000L, "1.5 MB")]
        public void FormatBytesFollowsTheSizeType(SizeType sizeType, long bytes, string expected)
        {
            var old = Options.Setting.SizeType;
            Options.Setting.SizeType = sizeType;
            try
            {
                Assert.Equal(expected, bytes.FormatBytes());
            }
            finally
            {
                Options.Setting.SizeType = old;
            }
        }

        [Fact]
        public void LogFileStartsAnewPastItsLimit()
        {
            var logFile = Path.Combine(TestEnvironment.NewFolder(), "limit.log");
            Options.Setting.LogFileName = logFile;
            Options.Setting.LogToFile = true;
            Options.Setting.LimitLogFile = true;
            Options.Setting.LimitLogFileSize = 1;
            try
            {
                // Each line is about 40 KB, so 40 lines write about 1.6 MB against the 1 MiB the
                // bound below allows; about 26 lines stay under 1,048,576 bytes and the next
                // passes it, so the file must start over at least once.
                for (int i = 0; i < 40; i++)
                    Rush.Log(LogFrom.App, LogLevel.Status, "line " + i + new string('x', 40000));
                var text = File.ReadAllText(logFile);
                Assert.True(new FileInfo(logFile).Length <= 1024 * 1024 + 40100);
                Assert.Contains("line 30", text);
                Assert.Contains("line 39", text);
                Assert.DoesNotContain("line 0x", text);
            }
            finally
            {
                Options.Setting.LogToFile = false;
            }
        }
    }
}
