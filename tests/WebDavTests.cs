/*
 * Integration tests drive the pane view models and the shared TransferManager against a local
 * WebDAV server, plus an FTP server for relaying, and check the results on the servers' disk
 * folders. Each server lives in a using block, so it is disposed when its test ends. Queued
 * transfers run asynchronously, so each test calls Idle before asserting on their results. The
 * resume step changes a setting on the shared manager and restores it in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;
using FTPRushCore.ViewModels;
using Xunit;

namespace FTPRush.Tests
{
    /// <summary>
    /// WebDAV and OwnCloud (WebDAV at /remote.php/webdav) through the panes and the transfer queue,
    /// against apache2's mod_dav.
    /// </summary>
    public class WebDavTests
    {
        [Theory]
        [InlineData(ServerProtocol.WebDAV)]
        [InlineData(ServerProtocol.OwnCloud)]
        public async Task PaneListsCreatesRenamesAndDeletes(ServerProtocol protocol)
        {
            using (var dav = new WebDavServer(protocol))
            {
                var model = await TestEnvironment.Pane(dav.ToServer());
                // The outer directory must exist before the inner one can be created, so the order
                // of these two calls matters.
                await model.CreateDirectory("new folder/");
                await model.CreateDirectory("new folder/inner/");
                await model.ChangeDir("new folder");
                Assert.Equal("/new folder/", model.CurrentDir);
                // A subdirectory listing starts with "..", while the root listings checked below
                // have none.
                Assert.Equal(new[] { "..", "inner" }, model.Items.Select(i => i.Name));
                await model.ChangeDir("..");
                await model.RenameDir("new folder", "dir ü");
                // Checking the disk shows that the rename moved the child directory along with its
                // non-ASCII-named parent.
                Assert.True(Directory.Exists(Path.Combine(dav.Root, "dir ü", "inner")));
                Assert.Equal("dir ü", model.Items.Single().Name);
                Assert.True(model.Items.Single().Dir);
                await model.DeleteDir("dir ü");
                Assert.Empty(model.Items);
                // An empty root on disk proves that the delete also removed the inner directory.
                Assert.Empty(Directory.GetFileSystemEntries(dav.Root));
            }
        }

        /// <summary>
        /// Up from the local disk, renamed, down with a resume (a ranged GET), relayed to an FTP
        /// server, deleted.
        /// </summary>
        [Fact]
        public async Task FilesGoUpDownAndToFtpThroughTheQueue()
        {
            var tm = TransferManager.Instance();
            var local = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(local, "up.txt"), "hello world");
            File.WriteAllText(Path.Combine(local, "down.txt"), "HELLO");
            using (var dav = new WebDavServer())
            using (var ftp = new FtpServer())
            {
                var localPane = await TestEnvironment.Pane(Server.Local);
                await localPane.ChangeDir(local);
                var remote = await TestEnvironment.Pane(dav.ToServer());
                // TransferFile only queues the job, so Idle has to wait before the file can be
                // read back.
                localPane.TransferFile("up.txt", remote, null, false);
                await Idle(tm);
                Assert.Equal("hello world", File.ReadAllText(Path.Combine(dav.Root, "up.txt")));

                await remote.RenameFile("up.txt", "down.txt");
                // Example: the local down.txt holds "HELLO" (5 bytes), so resuming fetches only "
                // world" from offset 5 of "hello world", giving "HELLO world".
                tm.ServerToLocalAction = TargetExist.Resume;
                try
                {
                    remote.TransferFile("down.txt", localPane, null, false);
                    await Idle(tm);
                }
                finally
                {
                    // The manager is a shared instance, so the setting is restored even when the
                    // transfer throws.
                    tm.ServerToLocalAction = TargetExist.Setting;
                }
                Assert.Equal("HELLO world", File.ReadAllText(Path.Combine(local, "down.txt")));

                // The relay sends the whole remote file, so the FTP copy is the full "hello
                // world".
                remote.TransferFile("down.txt", await TestEnvironment.Pane(ftp.ToServer()), null, false);
                await Idle(tm);
                Assert.Equal("hello world", File.ReadAllText(Path.Combine(ftp.Root, "down.txt")));

                await remote.DeleteFile("down.txt");
                Assert.Empty(remote.Items);
                Assert.Empty(Directory.GetFileSystemEntries(dav.Root));
                Assert.Empty(tm.GetFailedItems());
            }
        }

        private static async Task Idle(TransferManager tm)
        {
            // Polls up to 400 × 50 ms, about 20 seconds, until no job is active and no transfer is
            // counted.
            for (int i = 0; i < 400 && (tm.IsActive || tm.GetActiveTransfer() > 0); i++)
                await Task.Delay(50);
            Assert.False(tm.IsActive);
        }

        [Fact]
        public async Task QuickConnectHttpLogsInAndAWrongPasswordIsRefused()
        {
            using (var dav = new WebDavServer())
            {
                // As quick connect builds it: HTTP, encryption item 0.
                var server = new Server { Protocol = ServerProtocol.HTTP, UseHTTPS = false, Host = "127.0.0.1", Port = dav.Port, Username = WebDavServer.User, Password = WebDavServer.Password };
                var model = await TestEnvironment.Pane(server);
                Assert.True(model.IsConnected);
                Assert.Equal("/", model.CurrentDir);

                // Reuses the same Server object and changes only the password, so the refusal
                // comes from the bad credentials alone.
                server.Password = "wrong";
                var watch = Stopwatch.StartNew();
                model = await TestEnvironment.Pane(server);
                Assert.False(model.IsConnected);
                // The refusal must arrive before one ConnectionDelay has passed.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(Options.Setting.ConnectionDelay));
            }
        }
    }
}
