using System;
using System.IO;
using System.Linq;
using FTPRushCore.Models;
using Newtonsoft.Json;

namespace FTPRushCore
{
    /// <summary>
    /// The site tree: RootItem holds the Quick Connect folder and then the Sites folder.
    /// </summary>
    public class SiteSettingData
    {
        public SiteItem RootItem { get; set; }

        [JsonIgnore]
        public SiteItem QuickConnectItem => RootItem.Children[0];

        [JsonIgnore]
        public SiteItem SitesItem => RootItem.Children[1];

        internal static SiteItem NewTree()
        {
            var root = new SiteItem { Name = string.Empty };
            root.Children.Add(new SiteItem { Name = "Quick Connect" });
            root.Children.Add(new SiteItem { Name = "Sites" });
            return root;
        }

        /// <summary>
        /// The number of sites in the Sites folder.
        /// </summary>
        public int GetSiteCount()
        {
            return CountSites(SitesItem);
        }

        private static int CountSites(SiteItem item)
        {
            return item.Children.Sum(c => (c.Server != null ? 1 : 0) + CountSites(c));
        }

        /// <summary>
        /// Finds an item by its names from below the root joined with '/', e.g. "Sites/Work/Box";
        /// null when there is none.
        /// </summary>
        public SiteItem GetSiteByFullName(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;
            var item = RootItem;
            foreach (var name in fullName.Split('/'))
            {
                item = item.Children.FirstOrDefault(c => c.Name == name);
                if (item == null)
                    return null;
            }
            return item;
        }

        public SiteItem GetSiteByServer(Server server)
        {
            return FindPath(RootItem, server, null)?.Item1;
        }

        /// <summary>
        /// The full name of the item holding this server, as GetSiteByFullName takes it.
        /// </summary>
        public string GetFullNameByServer(Server server)
        {
            return FindPath(RootItem, server, null)?.Item2;
        }

        private static Tuple<SiteItem, string> FindPath(SiteItem parent, Server server, string path)
        {
            if (server == null)
                return null;
            foreach (var child in parent.Children)
            {
                var childPath = path == null ? child.Name : path + "/" + child.Name;
                if (ReferenceEquals(child.Server, server))
                    return Tuple.Create(child, childPath);
                var found = FindPath(child, server, childPath);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps the site tree in site.json in the settings folder.
    /// </summary>
    public static class SiteManager
    {
        private const string SiteFile = "site.json";

        public static SiteSettingData SiteSetting { get; } = new SiteSettingData();

        /// <summary>
        /// The tree to export; the caller sets its RootItem before Export.
        /// </summary>
        public static SiteSettingData SiteSettingExport { get; } = new SiteSettingData();

        static SiteManager()
        {
            SiteSetting.RootItem = Read(Rush.FileHelper.GetSettingFolder() + SiteFile) ?? SiteSettingData.NewTree();
        }

        /// <summary>
        /// Reads a tree; null, with a warning, when the file is missing, broken or not a site tree.
        /// </summary>
        private static SiteItem Read(string fileName)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<SiteSettingData>(File.ReadAllText(fileName));
                if (data?.RootItem != null && data.RootItem.Children.Count >= 2)
                    return data.RootItem;
                Rush.Log(LogFrom.Settings, LogLevel.Warning, fileName + ": not a site tree");
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Settings, LogLevel.Warning, ex.Message);
            }
            return null;
        }

        private static void Write(SiteSettingData data, string fileName)
        {
            try
            {
                File.WriteAllText(fileName, JsonConvert.SerializeObject(data, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Rush.Log(LogFrom.Settings, LogLevel.Warning, ex.Message);
            }
        }

        public static void Save()
        {
            Write(SiteSetting, Rush.FileHelper.GetSettingFolder() + SiteFile);
        }

        /// <summary>
        /// Replaces the tree with the one in the file; a file that is not a site tree changes
        /// nothing.
        /// </summary>
        public static void Import(string fileName)
        {
            var root = Read(fileName);
            if (root != null)
                SiteSetting.RootItem = root;
        }

        public static void Export(string fileName)
        {
            Write(SiteSettingExport, fileName);
        }
    }
}
