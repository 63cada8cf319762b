using FTPRushCore.Models;

namespace FTPRushCore.Settings.SiteManager
{
    /// <summary>
    /// The site tree's fixed nodes, read from FTPRushCore.SiteManager.SiteSetting.
    /// </summary>
    public static class SiteSetting
    {
        public static SiteItem RootItem => global::FTPRushCore.SiteManager.SiteSetting.RootItem;
        public static SiteItem QuickConnectItem => global::FTPRushCore.SiteManager.SiteSetting.QuickConnectItem;
        public static SiteItem SitesItem => global::FTPRushCore.SiteManager.SiteSetting.SitesItem;
    }
}
