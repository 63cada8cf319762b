/*
 * Drives FileViewModel panes against the local disk, a pyftpdlib FTP server, real SOCKS5 and HTTP
 * proxies and a silent TCP listener, asserting on listed names, the current folder, raised events
 * and logged protocol lines. LogCapture hooks the static Rush.logevent for its lifetime so a test
 * can check which commands went out and which replies came back. LoginFtp builds a Server from a
 * running FtpServer, lets the test alter it, then logs a fresh model in. Tests that change
 * process-wide Options.Setting or SiteManager state save the old values first and put them back in
 * finally blocks, so later tests see the originals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Protocol;
using FTPRushCore.Protocol.FTP;
using FTPRushCore.Settings;
using FTPRushCore.ViewModels;
using Xunit;

namespace FTPRush.Tests
{
    /// <summary>
    /// The file panes' jobs through FileViewModel, on the local disk and on a real FTP server.
    /// </summary>
    public class PaneTests
    {
        /// <summary>
        /// Collects every log event raised while it lives. Dispose must run to unhook the static
        /// event; otherwise the handler stays attached and keeps collecting events from later
        /// tests.
        /// </summary>
        private sealed class LogCapture : IDisposable
        {
            /// <summary>
            /// A concurrent queue lets log events be enqueued from background threads while Has
            /// enumerates a snapshot of it.
            /// </summary>
            private readonly ConcurrentQueue<LogEventArgs> _lines = new ConcurrentQueue<LogEventArgs>();

            public LogCapture()
            {
                Rush.logevent += OnLog;
            }

            private void OnLog(object sender, LogEventArgs e)
            {
                _lines.Enqueue(e);
            }

            /// <summary>
            /// Matches by substring, so "530" is found anywhere in a response line at that level.
            /// </summary>
            public bool Has(LogLevel level, string text)
            {
                return _lines.Any(l => l.LogLevel == level && l.LogMsg.Contains(text));
            }

            public void Dispose()
            {
                Rush.logevent -= OnLog;
            }
        }

        /// <summary>
        /// Keeps the display order, so assertions on the array also check sorting.
        /// </summary>
        private static string[] Names(FileViewModel model)
        {
            return model.Items.Select(i => i.Name).ToArray();
        }

        /// <summary>
        /// A model made off xunit's SynchronizationContext, so its events are raised in order as
        /// they happen.
        /// </summary>

        private static async Task<FileViewModel> LoginFtp(FtpServer ftp, Action<Server> site = null)
        {
            var server = ftp.ToServer();
            // Runs before the login, so changes such as a wrong password, a proxy index or an
            // extra filter shape the connection itself.
            site?.Invoke(server);
            var model = TestEnvironment.NewModel(false);
            // A failed login does not throw here; the model is still returned and callers check
            // IsConnected.
            await model.Login(server);
            return model;
        }

        [Fact]
        public async Task LocalPaneBrowsesSortsAndCountsTheSelection()
        {
            // Names are appended straight to root because FormatDir's result ends with a
            // separator, as the expected "b-dir/" path below shows.
            var root = Rush.FormatDir(TestEnvironment.NewFolder());
            Directory.CreateDirectory(root + "b-dir");
            // The sizes 5 and 1 are chosen so the selected file's size shows up exactly as "5 B"
            // in the status text.
            File.WriteAllText(root + "a.txt", "12345");
            File.WriteAllText(root + "c.txt", "1");
            var model = TestEnvironment.NewModel(true);
            var dirs = new List<string>();
            model.DirChangeEvent += (s, d) => dirs.Add(d);
            await model.Login(Server.Local);
            Assert.Equal(Rush.FormatDir(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)), model.CurrentDir);

            await model.ChangeDir(root);
            // Default listing puts ".." first, then folders, then files by name.
            Assert.Equal(new[] { "..", "b-dir", "a.txt", "c.txt" }, Names(model));
            // Sorting by name again reverses the files (c.txt before a.txt), while ".." and the
            // folder stay on top.
            model.ReSortFileList(SortBy.Name);
            Assert.Equal(new[] { "..", "b-dir", "c.txt", "a.txt" }, Names(model));
            model.Select = false;
            model.Items.First(i => i.Name == "a.txt").IsSelected = true;
            // Only a.txt is selected, so the count is 0 folders, 1 file and 5 bytes.
            model.SetStatusText(true);
            Assert.Equal("Select Folder: 0  File: 1  Size: 5 B", model.StatusText);

            await model.ChangeDir("b-dir");
            Assert.Equal(root + "b-dir/", model.CurrentDir);
            await model.ChangeDir("..");
            Assert.Equal(root, model.CurrentDir);
            // The first recorded folder comes from the login to the home folder and is skipped;
            // the other three are root, b-dir and root again.
            Assert.Equal(new[] { root, root + "b-dir/", root }, dirs.Skip(1));
            await model.ChangeDir("/");
            // At the filesystem root there is no parent entry to show.
            Assert.DoesNotContain("..", Names(model));
        }

        /// <summary>
        /// Runs what is posted to it at once, as the current context.
        /// </summary>
        private sealed class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                // The posted callback runs synchronously with this context as Current, so handlers
                // can see which context delivered them, and the previous context is restored
                // afterwards.
                var old = Current;
                SetSynchronizationContext(this);
                d(state);
                SetSynchronizationContext(old);
            }
        }

        [Fact]
        public async Task EventsAreRaisedOnTheContextTheModelWasMadeOn()
        {
            var context = new InlineContext();
            // The model is constructed on a pool thread where the context is set, so it captures
            // it; the context is then cleared, leaving the rest of the test without it.
            var model = Task.Run(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context);
                var made = new FileViewModel(true, true);
                SynchronizationContext.SetSynchronizationContext(null);
                return made;
            }).Result;
            var seen = new List<SynchronizationContext>();
            model.ConnectEvent += (s, c) => seen.Add(SynchronizationContext.Current);
            model.DirChangeEvent += (s, d) => seen.Add(SynchronizationContext.Current);
            // Login runs on a pool thread with no context, so a handler seeing the InlineContext
            // proves the model posted through the context it captured. Exactly two events are
            // expected.
            await Task.Run(() => model.Login(Server.Local));
            Assert.Equal(new[] { context, context }, seen);
        }

        [Fact]
        public async Task FtpLoginStartsInTheSiteFolderAndMovesTheLocalPane()
        {
            using (var ftp = new FtpServer())
            {
                Directory.CreateDirectory(Path.Combine(ftp.Root, "pub", "d"));
                File.WriteAllText(Path.Combine(ftp.Root, "pub", "f.txt"), "abc");
                var server = ftp.ToServer();
                server.DefaultRemotePath = "/pub";
                server.DefaultLocalPath = "/tmp";
                var site = new SiteItem { Name = "Box", Server = server };
                // The site goes into the global site list so the login records its path as
                // "Sites/Box"; the finally block removes it again.
                SiteManager.SiteSetting.SitesItem.Children.Add(site);
                var model = TestEnvironment.NewModel(false);
                string localPath = null;
                bool? connected = null;
                model.SetLocalPathEvent += (s, p) => localPath = p;
                model.ConnectEvent += (s, c) => connected = c;
                try
                {
                    await model.Login(server);
                    // The second login checks that the recent-server list holds "Sites/Box" only
                    // once.
                    await model.Login(server);
                    Assert.True(connected);
                    Assert.Equal("/pub/", model.CurrentDir);
                    Assert.Equal(new[] { "..", "d", "f.txt" }, Names(model));
                    // Items[2] is f.txt, which holds the 3 bytes "abc".
                    Assert.Equal(3, model.Items[2].Size);
                    Assert.Equal(server.DisplayText, model.Title);
                    // The site's DefaultLocalPath reaches the local pane through
                    // SetLocalPathEvent.
                    Assert.Equal("/tmp", localPath);
                    Assert.Equal("Sites/Box", Options.Setting.LastConnectServerNameList.Last());
                    Assert.Single(Options.Setting.LastConnectServerNameList, "Sites/Box");

                    // Close raises ConnectEvent with false, clears Server and empties the list.
                    await model.Close();
                    Assert.False(connected);
                    Assert.Null(model.Server);
                    Assert.Empty(model.Items);
                }
                finally
                {
                    SiteManager.SiteSetting.SitesItem.Children.Remove(site);
                    Options.Setting.LastConnectServerNameList.Remove("Sites/Box");
                }
            }
        }

        [Fact]
        public async Task FtpPaneCreatesRenamesMovesAndDeletes()
        {
            using (var ftp = new FtpServer())
            {
                File.WriteAllText(Path.Combine(ftp.Root, "a.txt"), "a");
                File.WriteAllText(Path.Combine(ftp.Root, "gone.txt"), "g");
                var model = await LoginFtp(ftp);
                // Paths are relative to the current folder "/"; the trailing slash is accepted.
                await model.CreateDirectory("new/");
                await model.CreateDirectory("new/inner/");
                await model.RenameFile("a.txt", "b.txt");
                // A rename whose target lies in another folder moves the file into new/inner.
                await model.RenameFile("b.txt", "new/inner/b.txt");
                await model.ChangeDir("new/inner");
                // The "../" in the target moves the file up from new/inner into new.
                await model.RenameFile("b.txt", "../b.txt");
                await model.ChangeDir("/");
                await model.DeleteFile("gone.txt");
                Assert.True(File.Exists(Path.Combine(ftp.Root, "new", "b.txt")));
                Assert.Equal(new[] { "new" }, Names(model));

                await model.RenameDir("new", "old");
                Assert.Equal(new[] { "old" }, Names(model));
                // "old" still holds inner and b.txt, yet the server root ends up empty, so
                // DeleteDir removes the folder's contents too.
                await model.DeleteDir("old");
                Assert.Empty(Directory.GetFileSystemEntries(ftp.Root));
                Assert.Empty(model.Items);
            }
        }

        [Fact]
        public async Task FtpPaneRefusesAPathItCannotList()
        {
            using (var ftp = new FtpServer())
            {
                Directory.CreateDirectory(Path.Combine(ftp.Root, "there"));
                var model = await LoginFtp(ftp);
                // A path that cannot be listed returns false and leaves CurrentDir unchanged.
                Assert.False(await model.ChangeDir_CheckFirst("/missing"));
                Assert.Equal("/", model.CurrentDir);
                Assert.True(await model.ChangeDir_CheckFirst("/there"));
                Assert.Equal("/there/", model.CurrentDir);
            }
        }

        [Fact]
        public async Task WrongPasswordIsRefusedWithoutRetries()
        {
            using (var ftp = new FtpServer())
            using (var log = new LogCapture())
            {
                var watch = Stopwatch.StartNew();
                var model = await LoginFtp(ftp, s => s.Password = "wrong");
                Assert.False(model.IsConnected);
                Assert.Null(model.Server);
                Assert.True(log.Has(LogLevel.Response, "530"));
                // Finishing faster than one ConnectionDelay shows that no retry wait followed the
                // 530 reply.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(Options.Setting.ConnectionDelay));
            }
        }

        [Theory]
        [InlineData(FTPEnryptMode.Explicit)]
        [InlineData(FTPEnryptMode.Implicit)]
        public async Task FtpsLogsInAndListsOverTls(FTPEnryptMode mode)
        {
            using (var ftp = new FtpServer(mode))
            using (var log = new LogCapture())
            {
                File.WriteAllText(Path.Combine(ftp.Root, "x.txt"), "x");
                var model = await LoginFtp(ftp);
                Assert.Equal(new[] { "x.txt" }, Names(model));
                // "AUTH TLS" appears only in explicit mode; in implicit mode TLS starts with the
                // connection.
                Assert.Equal(mode == FTPEnryptMode.Explicit, log.Has(LogLevel.Command, "AUTH TLS"));
                // Both modes send "PROT P", so the data connection for the listing is protected
                // too.
                Assert.True(log.Has(LogLevel.Command, "PROT P"));
            }
        }

        [Fact]
        public async Task RawCommandAndItsReplyAreLogged()
        {
            using (var ftp = new FtpServer())
            using (var log = new LogCapture())
            {
                var model = await LoginFtp(ftp);
                ((FTPService)model.Client).Command("HELP");
                // Command does not wait for the reply, so this polls up to 50 × 100 ms = 5 s for
                // the "214 " line.
                for (int i = 0; i < 50 && !log.Has(LogLevel.Response, "214 "); i++)
                    await Task.Delay(100);
                Assert.True(log.Has(LogLevel.Command, "HELP"));
                // The HELP reply lists the server's commands, and MLSD is expected among them.
                Assert.True(log.Has(LogLevel.Response, "MLSD"));
            }
        }

        [Theory]
        [InlineData(ProxyType.SOCKS5)]
        [InlineData(ProxyType.HTTP)]
        public async Task SiteProxyCarriesControlAndDataConnections(ProxyType type)
        {
            var setting = Options.Setting;
            var proxies = setting.ProxyServers;
            var bypass = setting.ByPassLocalAddress;
            using (var ftp = new FtpServer())
            using (var proxy = new ProxyServer(type))
            {
                try
                {
                    // The first entry points at a free port that nothing listens on, so a
                    // connection routed through it would fail.
                    setting.ProxyServers = new List<Proxy> { new Proxy { Host = "127.0.0.1", Port = ServerProcess.FreePort() }, proxy.ToProxy() };
                    setting.ByPassLocalAddress = false;
                    var model = await LoginFtp(ftp, s => s.ProxyServerIndex = 3);
                    Assert.True(model.IsConnected);
                    // Pulls destination ports from microsocks "connected to" lines or tinyproxy
                    // "CONNECT" lines.
                    var ports = Regex.Matches(proxy.Output, @"(connected to|CONNECT) 127\.0\.0\.1:(\d+)").Cast<Match>()
                        .Select(m => int.Parse(m.Groups[2].Value)).ToList();
                    Assert.Contains(ftp.Port, ports);
                    // One port must be the control port; any other port is a data connection that
                    // also went through the proxy.
                    Assert.Contains(ports, p => p != ftp.Port);
                }
                finally
                {
                    setting.ProxyServers = proxies;
                    setting.ByPassLocalAddress = bypass;
                }
            }
        }

        [Fact]
        public async Task FileFilterTakesTheSiteFirstThenTheGlobalOnes()
        {
            var global = Options.Setting.FileFilters;
            var files = new RushFileFilter { Mask = "*.LO?", FileFilterScope = FileFilterScope.File };
            var folders = new RushFileFilter { Mask = "^te?mp$", IsRegex = true, FileFilterScope = FileFilterScope.Folder };
            var site = new RushFileFilter { Mask = "*.log" };
            // The first global filter is an invalid regex; lookups must get past it without
            // throwing and go on to the next filters.
            Options.Setting.FileFilters = new List<RushFileFilter> { new RushFileFilter { Mask = "([", IsRegex = true }, files, folders };
            try
            {
                var local = TestEnvironment.NewModel(true);
                await local.Login(Server.Local);
                // "*.LO?" matches "a.log" regardless of case, but only for files.
                Assert.Same(files, local.GetFileFilter("a.log", false));
                Assert.Null(local.GetFileFilter("a.log", true));
                Assert.Same(folders, local.GetFileFilter("tmp", true));
                Assert.Null(local.GetFileFilter("tmp", false));
                // The regex is anchored with ^ and $, so "my-temp" does not match.
                Assert.Null(local.GetFileFilter("my-temp", true));
                using (var ftp = new FtpServer())
                {
                    var remote = await LoginFtp(ftp, s => s.FileFilters.Add(site));
                    // The site filter wins over the global file filter and, with no scope set,
                    // also matches a folder query.
                    Assert.Same(site, remote.GetFileFilter("a.log", true));
                    Assert.Same(folders, remote.GetFileFilter("temp", true));
                    // Switching IncludeGlobalFileFilter off after login takes effect on the next
                    // lookup, so only site filters are left.
                    remote.Server.IncludeGlobalFileFilter = false;
                    Assert.Null(remote.GetFileFilter("temp", true));
                }
            }
            finally
            {
                Options.Setting.FileFilters = global;
            }
        }

        [Fact]
        public async Task FailedConnectIsRetriedAfterTheDelay()
        {
            var setting = Options.Setting;
            var retries = setting.ConnectionRetryNum;
            var delay = setting.ConnectionDelay;
            setting.ConnectionRetryNum = 2;
            setting.ConnectionDelay = 1;
            try
            {
                var watch = Stopwatch.StartNew();
                var model = TestEnvironment.NewModel(false);
                // Nothing listens on the free port, so every connection attempt is refused.
                await model.Login(new Server { Protocol = ServerProtocol.FTP, Host = "127.0.0.1", Port = ServerProcess.FreePort() });
                Assert.False(model.IsConnected);
                // With ConnectionRetryNum 2 and ConnectionDelay 1 s, at least 2 s must pass before
                // the login gives up.
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2));
            }
            finally
            {
                setting.ConnectionRetryNum = retries;
                setting.ConnectionDelay = delay;
            }
        }

        [Fact]
        public async Task LoginToAServerThatNeverAnswersEndsAfterTheTimeoutAndOnCancel()
        {
            var setting = Options.Setting;
            var timeout = setting.ConnectionTimeOut;
            var retries = setting.ConnectionRetryNum;
            var delay = setting.ConnectionDelay;
            // Accepts TCP connections but never sends an FTP greeting.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            setting.ConnectionTimeOut = 1;
            setting.ConnectionRetryNum = 1;
            setting.ConnectionDelay = 0;
            try
            {
                var server = new Server { Protocol = ServerProtocol.FTP, Host = "127.0.0.1", Port = ((IPEndPoint)silent.LocalEndpoint).Port };
                var model = TestEnvironment.NewModel(false);
                var watch = Stopwatch.StartNew();
                var login = model.Login(server);
                // The login must end within 10 s, and at least 2 s must pass: two attempts (the
                // first plus one retry), each waiting out the 1 s timeout.
                Assert.Same(login, await Task.WhenAny(login, Task.Delay(10000)));
                Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(2));

                // The long timeout means only the cancel below can end this second login within
                // the 5 s allowed.
                setting.ConnectionTimeOut = 60;
                login = model.Login(server);
                await Task.Delay(500);
                model.CancelCurrentAction();
                Assert.Same(login, await Task.WhenAny(login, Task.Delay(5000)));
                Assert.False(model.IsConnected);
            }
            finally
            {
                silent.Stop();
                setting.ConnectionTimeOut = timeout;
                setting.ConnectionRetryNum = retries;
                setting.ConnectionDelay = delay;
            }
        }
    }
}
