using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Settings;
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
    }
}
