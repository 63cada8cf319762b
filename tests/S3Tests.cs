using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FTPRushCore;
using FTPRushCore.Models;
using FTPRushCore.Transfer;
using FTPRushCore.ViewModels;
using Xunit;

namespace FTPRush.Tests
{
    /// <summary>
    /// An Amazon S3 pane through FileViewModel and TransferManager, against s3rver.
    /// </summary>
    public class S3Tests : IClassFixture<S3Server>
    {
        private readonly S3Server _s3;

        public S3Tests(S3Server s3)
        {
            _s3 = s3;
        }

        private static async Task<FileViewModel> Pane(Server server, string dir = null)
        {
            var model = Task.Run(() => new FileViewModel(server.Protocol == ServerProtocol.Local, true)).Result;
            await model.Login(server);
            if (dir != null)
                await model.ChangeDir(dir);
            return model;
        }

        private static async Task Transfer(FileViewModel from, string name, FileViewModel to)
        {
            var tm = TransferManager.Instance();
            from.TransferFile(name, to, null, false);
            for (int i = 0; i < 400 && tm.IsActive; i++)
                await Task.Delay(50);
            Assert.Empty(tm.GetFailedItems());
            tm.GetSuccessfulItems().Clear();
            await to.Refresh();
        }

        [Fact]
        public async Task BucketsFoldersAndFilesAreListedMadeTransferredRenamedAndDeleted()
        {
            var s3 = await Pane(_s3.ToServer());
            Assert.Equal("/", s3.CurrentDir);
            Assert.Contains(s3.Items, i => i.Name == S3Server.Bucket && i.Dir);

            await s3.ChangeDir(S3Server.Bucket);
            Assert.Equal("/" + S3Server.Bucket + "/", s3.CurrentDir);
            await s3.CreateDirectory("dir");
            Assert.Equal(new[] { "..", "dir" }, s3.Items.Select(i => i.Name));
            Assert.True(s3.Items[1].Dir);

            var up = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(up, "a.txt"), "hello");
            await Transfer(await Pane(Server.Local, up), "a.txt", s3);
            Assert.Equal(5, s3.Items.Single(i => i.Name == "a.txt").Size);

            var down = await Pane(Server.Local, TestEnvironment.NewFolder());
            await Transfer(s3, "a.txt", down);
            Assert.Equal("hello", File.ReadAllText(down.CurrentDir + "a.txt"));

            await s3.RenameFile("a.txt", "b.txt");
            Assert.Equal(new[] { "..", "dir", "b.txt" }, s3.Items.Select(i => i.Name));
            await s3.DeleteFile("b.txt");
            await s3.DeleteDir("dir");
            Assert.Equal(new[] { ".." }, s3.Items.Select(i => i.Name));
        }

        [Fact]
        public async Task AWrongSecretKeyIsRefused()
        {
            _s3.SignatureVersion2 = true;
            try
            {
                Assert.False((await Pane(_s3.ToServer("wrong"))).IsConnected);
                Assert.True((await Pane(_s3.ToServer())).IsConnected);
            }
            finally
            {
                _s3.SignatureVersion2 = false;
            }
        }
    }
}
