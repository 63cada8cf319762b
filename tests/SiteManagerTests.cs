/*
 * Checks the site tree held in SiteManager.SiteSetting: a save, export and import round trip, an
 * import of a truncated file, and lookups by full name and by server. AddSite hangs a folder with
 * one site under SitesItem, and the tests clear or remove it afterwards because the tree is
 * global.
 */
using System.IO;
using FTPRushCore;
using FTPRushCore.Models;
using Xunit;

namespace FTPRush.Tests
{
    public class SiteManagerTests
    {
        private static SiteItem AddSite(string folder, string name, Server server)
        {
            // The folder item holds a single child site. The folder is returned so a test can
            // detach it again.
            var parent = new SiteItem { Name = folder };
            parent.Children.Add(new SiteItem { Name = name, Server = server });
            SiteManager.SiteSetting.SitesItem.Children.Add(parent);
            return parent;
        }

        [Fact]
        public void SitesRoundTripThroughSaveExportAndImport()
        {
            var server = new Server { Protocol = ServerProtocol.SFTP, Host = "example.test", Port = 22, Username = "u" };
            server.BookMarks.Add(new BookMark { Name = "www", Path = "/var/www/" });
            var folder = AddSite("Work", "Box", server);
            SiteManager.Save();
            var file = Path.Combine(TestEnvironment.NewFolder(), "site.json");
            // Export writes SiteSettingExport, so that object is handed the live tree first.
            SiteManager.SiteSettingExport.RootItem = SiteManager.SiteSetting.RootItem;
            SiteManager.Export(file);
            // Removing the folder before the import means any site found afterwards can only have
            // come from the file.
            SiteManager.SiteSetting.SitesItem.Children.Remove(folder);

            SiteManager.Import(file);

            // The full name runs from the Sites root through the folder to the site, for example
            // "Sites/Work/Box".
            var site = SiteManager.SiteSetting.GetSiteByFullName("Sites/Work/Box");
            Assert.NotNull(site);
            Assert.True(site.Server.IsSameServer(server));
            Assert.Equal("/var/www/", site.Server.BookMarks[0].Path);
            // After the import, the unqualified SiteManager and FTPRushCore.Settings.SiteManager
            // must expose the very same QuickConnectItem object.
            Assert.Same(SiteManager.SiteSetting.QuickConnectItem, FTPRushCore.Settings.SiteManager.SiteSetting.QuickConnectItem);
            SiteManager.SiteSetting.SitesItem.Children.Clear();
        }

        [Fact]
        public void ImportOfABrokenFileKeepsTheTree()
        {
            var root = SiteManager.SiteSetting.RootItem;
            var file = Path.Combine(TestEnvironment.NewFolder(), "broken.json");
            // The JSON is cut off after its first key, so it cannot parse.
            File.WriteAllText(file, "{ \"RootItem\": ");

            SiteManager.Import(file);

            // A failed import must leave the same RootItem object in place.
            Assert.Same(root, SiteManager.SiteSetting.RootItem);
        }

        [Fact]
        public void SitesAreFoundByFullNameAndByServer()
        {
            var server = new Server { Protocol = ServerProtocol.FTP, Host = "ftp.example.test", Port = 21 };
            AddSite("Lookup", "Site", server);
            try
            {
                Assert.Same(server, SiteManager.SiteSetting.GetSiteByFullName("Sites/Lookup/Site").Server);
                Assert.Null(SiteManager.SiteSetting.GetSiteByFullName("Sites/Lookup/Gone"));
                Assert.Equal("Site", SiteManager.SiteSetting.GetSiteByServer(server).Name);
                // This is a different object with the same host and port and no protocol set, and
                // it must find no site.
                Assert.Null(SiteManager.SiteSetting.GetSiteByServer(new Server { Host = "ftp.example.test", Port = 21 }));
                // Only the site added above is counted. The other tests clear SitesItem, which
                // keeps the count at 1.
                Assert.Equal(1, SiteManager.SiteSetting.GetSiteCount());
            }
            finally
            {
                SiteManager.SiteSetting.SitesItem.Children.Clear();
            }
        }
    }
}
