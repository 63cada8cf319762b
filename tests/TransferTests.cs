using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using FTPRushCore.ViewModels;
using Xunit;

namespace FTPRush.Tests
{
    /// <summary>
    /// Transfers and the queue through FileViewModel and TransferManager, between the local disk
    /// and real FTP servers.
    /// </summary>
    public class TransferTests : IDisposable
    {
        private sealed class FakeGui : IGuiHelper
        {
            public AskRet Answer;
            public int Asked;
            public readonly ConcurrentQueue<string> Refreshed = new ConcurrentQueue<string>();

            public Task<AskRet> AskFileExistAction(TransferFileInfo source, TransferFileInfo target)
            {
                Asked++;
                return Task.FromResult(Answer);
            }

            public string GetNewFileName(string oldname) => "new-" + Rush.GetPathLastPart(oldname);
            public void RefreshFileList(string dir, Server serverItem) => Refreshed.Enqueue(serverItem.Port + dir);
            public void ResetFileList(string dir, Server serverItem) => Refreshed.Enqueue(serverItem.Port + dir);
            public void ShowToast(string msg) { }
            public void Quit() { }
            public int ColorFromRGB(int r, int g, int b) => 0;
            public void ResizeImage(string filepath, float width, float height, RushFileInfo item) { }
            public Task ConnectServer(Server serverItem) => Task.CompletedTask;
            public void OpenUrl(string url) { }
            public string LoadSetting(string key) => null;
            public void SaveSetting(string key, string setting) { }
        }

        private readonly TransferManager _tm = TransferManager.Instance();
        private readonly FakeGui _gui = new FakeGui();
        private readonly IGuiHelper _oldGui = Rush.GuiHelper;
        private readonly OptionSetting _setting = Options.Setting;
        private readonly int _retry, _delay;
        private readonly bool _fxp;
        private readonly List<RushFileFilter> _filters;
        private readonly TargetExistRule[] _rules;

        public TransferTests()
        {
            Rush.Initialize(_gui, Rush.MainWindowHelper);
            _retry = _setting.ConnectionRetryNum;
            _delay = _setting.ConnectionDelay;
            _fxp = _setting.DirectFXP;
            _filters = _setting.FileFilters;
            _rules = _setting.TargetExistRules;
            _setting.ConnectionRetryNum = 1;
            _setting.ConnectionDelay = 0;
            _setting.FileFilters = new List<RushFileFilter>();
            _setting.TargetExistRules = new[] { new TargetExistRule(), new TargetExistRule(), new TargetExistRule() };
        }

        public void Dispose()
        {
            _tm.StopProcess();
            _tm.StopAndRemoveAll();
            _tm.RemoveAllFailedItem();
            _tm.GetSuccessfulItems().Clear();
            _tm.GetSkippedItems().Clear();
            _tm.LocalToServerAction = TargetExist.Setting;
            _setting.ConnectionRetryNum = _retry;
            _setting.ConnectionDelay = _delay;
            _setting.DirectFXP = _fxp;
            _setting.FileFilters = _filters;
            _setting.TargetExistRules = _rules;
            Rush.Initialize(_oldGui, Rush.MainWindowHelper);
        }

        private static async Task<FileViewModel> Pane(Server server, string dir)
        {
            var model = Task.Run(() => new FileViewModel(server.Protocol == ServerProtocol.Local, true)).Result;
            await model.Login(server);
            await model.ChangeDir(dir);
            return model;
        }

        private async Task Idle()
        {
            for (int i = 0; i < 400 && (_tm.IsActive || _tm.GetActiveTransfer() > 0); i++)
                await Task.Delay(50);
            Assert.False(_tm.IsActive);
        }

        private static void AssertTree(string dir)
        {
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.True(Directory.Exists(Path.Combine(dir, "sub", "empty")));
            Assert.False(File.Exists(Path.Combine(dir, "skip.tmp")));
        }

        [Fact]
        public async Task FolderTreeGoesUpDownAndThroughThisMachineBetweenServers()
        {
            var local = TestEnvironment.NewFolder();
            Directory.CreateDirectory(Path.Combine(local, "tree", "sub", "empty"));
            File.WriteAllText(Path.Combine(local, "tree", "a.txt"), "a");
            File.WriteAllText(Path.Combine(local, "tree", "sub", "b.txt"), "bb");
            File.WriteAllText(Path.Combine(local, "tree", "skip.tmp"), "t");
            _setting.FileFilters.Add(new RushFileFilter { Mask = "*.tmp", SkipLocalToServer = true });
            var up = _tm.Server_Local_File;
            var down = _tm.Local_Server_File;
            var relayed = _tm.Server_Server_File;
            using (var ftp = new FtpServer())
            using (var ftp2 = new FtpServer())
            {
                var localPane = await Pane(Server.Local, local);
                var remote = await Pane(ftp.ToServer(), "/");
                await localPane.TraverseDir(new List<string> { "tree/" }, remote, null, false);
                await Idle();
                AssertTree(Path.Combine(ftp.Root, "tree"));
                Assert.Equal(up + 2, _tm.Server_Local_File);
                Assert.Contains(_tm.GetSkippedItems(), i => i.DisplayText == "skip.tmp");
                Assert.Contains(ftp.Port + "/", _gui.Refreshed);
                Assert.Contains(ftp.Port + "/tree/sub/", _gui.Refreshed);

                var target = TestEnvironment.NewFolder();
                Directory.CreateDirectory(Path.Combine(target, "into"));
                var targetPane = await Pane(Server.Local, target);
                await remote.TraverseDir(new List<string> { "tree/" }, targetPane, targetPane.CurrentDir + "into/", false);
                await Idle();
                AssertTree(Path.Combine(target, "into", "tree"));
                Assert.Equal(down + 2, _tm.Local_Server_File);

                _setting.DirectFXP = false;
                await remote.TraverseDir(new List<string> { "tree/" }, await Pane(ftp2.ToServer(), "/"), null, false);
                await Idle();
                AssertTree(Path.Combine(ftp2.Root, "tree"));
                Assert.Equal(relayed + 2, _tm.Server_Server_File);
                Assert.Empty(_tm.GetFailedItems());
            }
        }

        [Fact]
        public async Task DirectFxpCopiesBetweenServersWithoutThisMachine()
        {
            _setting.DirectFXP = true;
            var commands = new ConcurrentQueue<string>();
            EventHandler<LogEventArgs> onLog = (s, e) => commands.Enqueue(e.LogMsg);
            Rush.logevent += onLog;
            try
            {
                using (var ftp = new FtpServer())
                using (var ftp2 = new FtpServer())
                {
                    File.WriteAllText(Path.Combine(ftp.Root, "f.txt"), "fxp");
                    var from = await Pane(ftp.ToServer(), "/");
                    from.TransferFile("f.txt", await Pane(ftp2.ToServer(), "/"), null, false);
                    await Idle();
                    Assert.Equal("fxp", File.ReadAllText(Path.Combine(ftp2.Root, "f.txt")));
                }
            }
            finally
            {
                Rush.logevent -= onLog;
            }
            // The target is told where the source listens: the data goes server to server.
            Assert.Contains(commands, c => c.StartsWith("PORT "));
        }

        [Fact]
        public async Task TargetExistsActionsAndRules()
        {
            var local = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(local, "f.txt"), "hello world");
            File.WriteAllText(Path.Combine(local, "g.txt"), "hello world");
            var rules = _setting.TargetExistRules[(int)TargetPosition.LocalToServer];
            var cases = new (TargetExist action, string existing, string f, string g, Action<Server> site)[]
            {
                (TargetExist.Overwrite, "HELLO", "hello world", "hello world", null),
                (TargetExist.Resume, "HELLO", "HELLO world", "HELLO world", null),
                (TargetExist.Skip, "HELLO", "HELLO", "HELLO", null),
                (TargetExist.OverwriteIfNotLarger, "HELLO", "hello world", "hello world", null),
                (TargetExist.OverwriteIfNotLarger, "HELLO WORLD!", "HELLO WORLD!", "HELLO WORLD!", null),
                (TargetExist.Rename, "HELLO", "HELLO", "HELLO", null),
                (TargetExist.Ask, "HELLO", "HELLO world", "HELLO world", null),
                (TargetExist.Setting, "HELLO", "HELLO world", "HELLO world", null),
                (TargetExist.Setting, "HELLO", "HELLO", "HELLO", s =>
                {
                    s.OverwriteGlobalFileExistRules = true;
                    s.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSmaller = TargetExist.Skip;
                }),
            };
            rules.TargetIsSmaller = TargetExist.Resume;
            rules.TargetIsSame = rules.TargetIsLarger = TargetExist.Overwrite;
            _gui.Answer = new AskRet { TaskExist = TargetExist.Resume, Always = true };
            using (var ftp = new FtpServer())
            {
                var server = ftp.ToServer();
                var localPane = await Pane(Server.Local, local);
                var remote = await Pane(server, "/");
                foreach (var c in cases)
                {
                    File.WriteAllText(Path.Combine(ftp.Root, "f.txt"), c.existing);
                    File.WriteAllText(Path.Combine(ftp.Root, "g.txt"), c.existing);
                    server.OverwriteGlobalFileExistRules = false;
                    c.site?.Invoke(server);
                    _tm.LocalToServerAction = c.action;
                    _gui.Asked = 0;
                    localPane.TransferFile("f.txt", remote, null, true);
                    localPane.TransferFile("g.txt", remote, null, true);
                    _tm.StartProcess();
                    await Idle();
                    Assert.Equal(c.f, File.ReadAllText(Path.Combine(ftp.Root, "f.txt")));
                    Assert.Equal(c.g, File.ReadAllText(Path.Combine(ftp.Root, "g.txt")));
                    if (c.action == TargetExist.Ask)
                        Assert.Equal(1, _gui.Asked);
                    if (c.action == TargetExist.Rename)
                        Assert.Equal("hello world", File.ReadAllText(Path.Combine(ftp.Root, "new-g.txt")));
                    else if (c.f == c.existing)
                        Assert.Contains(_tm.GetSkippedItems(), i => i.DisplayText == "f.txt");
                    _tm.GetSkippedItems().Clear();
                }
            }
        }

        [Fact]
        public async Task QueuedItemWaitsIsSavedAndLoadedAndRunsOnStart()
        {
            var local = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(local, "q.txt"), "queued");
            var file = Path.Combine(local, "queue.json");
            using (var ftp = new FtpServer())
            {
                var localPane = await Pane(Server.Local, local);
                localPane.TransferFile("q.txt", await Pane(ftp.ToServer(), "/"), null, true);
                Assert.True(_tm.HasQueueItem);
                Assert.False(_tm.IsActive);
                _tm.SaveQueue(file);
                _tm.StopAndRemoveAll();
                Assert.False(_tm.HasQueueItem);

                _tm.LoadQueue(file);

                var item = Assert.Single(_tm.GetQueueItems());
                Assert.Equal(TransferState.Wait, item.TransferState);
                _tm.StartProcess();
                await Idle();
                Assert.Equal("queued", File.ReadAllText(Path.Combine(ftp.Root, "q.txt")));
                Assert.Contains(item, _tm.GetSuccessfulItems());
            }
        }

        [Fact]
        public async Task UnreachableItemFailsAfterRetryAndResetQueuesItAgain()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var warnings = 0;
            EventHandler<LogEventArgs> onLog = (s, e) => warnings += e.LogLevel == LogLevel.Warning ? 1 : 0;
            Rush.logevent += onLog;
            var local = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(local, "u.txt"), "u");
            try
            {
                _tm.AddItem(new TransferItem
                {
                    SourceServer = Server.Local,
                    TargetServer = new Server { Protocol = ServerProtocol.FTP, Host = "127.0.0.1", Port = port },
                    SourceName = Path.Combine(local, "u.txt"),
                    TargetName = "/u.txt",
                    TransferType = TransferType.Upload
                });
                await Idle();
            }
            finally
            {
                Rush.logevent -= onLog;
            }
            var item = Assert.Single(_tm.GetFailedItems());
            Assert.False(string.IsNullOrEmpty(item.Error));
            Assert.True(warnings >= 1);

            _tm.ResetAllFaildItem();

            Assert.Empty(_tm.GetFailedItems());
            Assert.Same(item, Assert.Single(_tm.GetQueueItems()));
            Assert.Equal(TransferState.Wait, item.TransferState);
            Assert.Null(item.Error);
        }
    }
}
