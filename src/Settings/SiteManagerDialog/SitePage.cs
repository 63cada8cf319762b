/*
 * Base for the site editor pages. It holds the Server being edited and a padded DynamicLayout that
 * subclasses fill with rows. Save does nothing here and is overridden by pages that write values
 * back.
 */
namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    using Eto.Drawing;
    using Eto.Forms;
    using FTPRushCore;
    using FTPRushCore.Models;

    internal class SitePage
    {
        #region Layout
        DynamicLayout _layout = new DynamicLayout
        {
            Padding = new Padding(10, 10, 10, 10),
            DefaultSpacing = new Size(10, 10)
        };
        public DynamicLayout Layout
        {
            get { return _layout; }
        }
        #endregion

        /// <summary>
        /// May be null. Subclasses must check it before reading or writing.
        /// </summary>
        protected Server ServerItem;

        public SitePage(Server server)
        {
            this.ServerItem = server;
        }

        public virtual void Save()
        {
        }
    }
}
