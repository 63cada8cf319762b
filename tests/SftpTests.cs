using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// SFTP through FileViewModel and TransferManager, on a real sshd.
    /// </summary>
    public class SftpTests
    {
        private static async Task<FileViewModel> Pane(Server server, string dir = null)
        {
            var model = Task.Run(() => new FileViewModel(server.Protocol == ServerProtocol.Local, true)).Result;
            await model.Login(server);
            if (dir != null)
                await model.ChangeDir(dir);
            return model;
        }

        private static string[] Names(FileViewModel model)
        {
            return model.Items.Select(i => i.Name).ToArray();
        }

        [Fact]
        public async Task PasswordLoginStartsInTheSiteFolderAndChangesTheTree()
        {
            using (var ssh = new SshServer())
            {
                Directory.CreateDirectory(Path.Combine(ssh.Root, "docs", "old", "deep"));
                File.WriteAllText(Path.Combine(ssh.Root, "docs", "old", "a.txt"), "abc");
                var server = ssh.ToServer();
                server.DefaultRemotePath = ssh.Root + "/docs";
                var pane = await Pane(server);
                Assert.Equal(ssh.Root + "/docs/", pane.CurrentDir);
                Assert.Equal(new[] { "..", "old" }, Names(pane));

                await pane.CreateDirectory("new");
                await pane.RenameFile("old", "kept");
                Assert.Equal(new[] { "..", "kept", "new" }, Names(pane));
                await pane.ChangeDir("kept");
                Assert.Equal(new[] { "..", "deep", "a.txt" }, Names(pane));
                Assert.Equal(3, pane.Items.Last().Size);
                await pane.ChangeDir("..");
                await pane.DeleteDir("kept");
                Assert.Equal(new[] { "..", "new" }, Names(pane));
                Assert.False(Directory.Exists(Path.Combine(ssh.Root, "docs", "kept")));
                await pane.ChangeDir("..");
                Assert.Equal(ssh.Root + "/", pane.CurrentDir);
                Assert.Equal(new[] { "..", "docs" }, Names(pane));
                await pane.Close();
            }
        }

        [Fact]
        public async Task KeyFileLogsInWhereTheWrongPasswordIsRefused()
        {
            using (var ssh = new SshServer())
            {
                var server = ssh.ToServer();
                server.Password = "wrong";
                Assert.False((await Pane(server)).IsConnected);

                var key = new SFTPKeyFile { Path = ssh.KeyFile, Password = SshServer.KeyPassphrase };
                Options.Setting.SFTPKeyFiles.Add(key);
                try
                {
                    var pane = await Pane(server);
                    Assert.True(pane.IsConnected);
                    Assert.Equal(ssh.Root + "/", pane.CurrentDir);
                    await pane.Close();
                }
                finally
                {
                    Options.Setting.SFTPKeyFiles.Remove(key);
                }
            }
        }

        private static async Task Transfer(FileViewModel source, string dir, FileViewModel target, string into = null)
        {
            var manager = TransferManager.Instance();
            await source.TraverseDir(new List<string> { dir }, target, into, false);
            for (int i = 0; i < 400 && (manager.IsActive || manager.GetActiveTransfer() > 0); i++)
                await Task.Delay(50);
            Assert.False(manager.IsActive);
        }

        private static void AssertTree(string dir)
        {
            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("bb", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
        }

        [Fact]
        public async Task FolderGoesUpDownAndRelaysBothWaysWithFtp()
        {
            var local = TestEnvironment.NewFolder();
            Directory.CreateDirectory(Path.Combine(local, "tree", "sub"));
            File.WriteAllText(Path.Combine(local, "tree", "a.txt"), "a");
            File.WriteAllText(Path.Combine(local, "tree", "sub", "b.txt"), "bb");
            using (var ssh = new SshServer())
            using (var ftp = new FtpServer())
            {
                var localPane = await Pane(Server.Local, local);
                var sftp = await Pane(ssh.ToServer());
                var ftpPane = await Pane(ftp.ToServer(), "/");
                await Transfer(localPane, "tree/", sftp);
                AssertTree(Path.Combine(ssh.Root, "tree"));

                await Transfer(sftp, "tree/", ftpPane);
                AssertTree(Path.Combine(ftp.Root, "tree"));
                await sftp.CreateDirectory("back");
                await Transfer(ftpPane, "tree/", sftp, sftp.CurrentDir + "back/");
                AssertTree(Path.Combine(ssh.Root, "back", "tree"));

                var target = TestEnvironment.NewFolder();
                await Transfer(sftp, "back/", await Pane(Server.Local, target));
                AssertTree(Path.Combine(target, "back", "tree"));
                await sftp.Close();
                await ftpPane.Close();
            }
        }
    }
}
