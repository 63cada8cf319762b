/*
 * Builds the tabbed editor for one site entry and passes save and validation through to its four
 * pages. Generate has to run first, because it creates the page objects from SiteItem.Server and
 * the tab control that Save, Check and SelectBookMark then use. All four pages share the same
 * Server object, so each page's Save writes into it. When the entry has no Server, the tabs are
 * disabled, Check passes without looking at any page and GetImage falls back to a folder icon.
 */
namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    using Eto.Drawing;
    using Eto.Forms;
    using FTPRushCore;
    using FTPRushCore.Protocol;
    using FTPRushCore.Settings;
    using System;
    using FTPRushCore.Models;

    internal class SiteDetails
    {
        public SiteItem SiteItem { get; set; }
        public bool ResultOK { get; set; }
        private SiteGeneralPage _siteGeneral;
        private SiteFileExistPage _siteFileExist;
        private SiteFileFilterPage _siteFileFilter;
        private SiteBookmarkPage _siteBookMark;
        public SiteDetails(SiteItem siteItem)
        {
            this.SiteItem = siteItem;
        }

        Panel group;
        TabControl tabControl;
        TabPage _pageBookmark;
        /// <summary>
        /// Returns without doing anything until Generate has created all four pages. After that, it
        /// writes each page's controls back into the shared Server, in tab order.
        /// </summary>
        public void Save()
        {
            if (_siteGeneral == null ||
                _siteFileExist == null ||
                _siteFileFilter == null ||
                _siteBookMark == null)
            {
                return;
            }

            _siteGeneral.Save();
            _siteFileExist.Save();
            _siteFileFilter.Save();
            _siteBookMark.Save();
        }

        /// <summary>
        /// With a Server, the icon comes from ImageManager for that Server. Otherwise it is the
        /// embedded folder image scaled to 16x16.
        /// </summary>
        public Image GetImage()
        {
            if (SiteItem.Server != null)
            {
                return ImageManager.GetImage(SiteItem.Server);
            }
            return Bitmap.FromResource("FTPRushDesktop.Images.folder.png").WithSize(16, 16);
        }

        /// <summary>
        /// Each call creates new pages and controls for the same Server and replaces the earlier
        /// ones. Save, Check and SelectBookMark then act on these latest controls.
        /// </summary>
        public Control Generate()
        {
            _siteGeneral = new SiteGeneralPage(SiteItem.Server);
            _siteFileExist = new SiteFileExistPage(SiteItem.Server);
            _siteFileFilter = new SiteFileFilterPage(SiteItem.Server);
            _siteBookMark = new SiteBookmarkPage(SiteItem.Server);

            tabControl = new TabControl();
            TabPage _pageGeneral = new TabPage
            {
                Text = FTPRushCore.Settings.Options.Lang[L.GENERAL],
                Content = _siteGeneral.Layout
            };

            TabPage _pageFileExist = new TabPage
            {
                Text = FTPRushCore.Settings.Options.Lang[L.FILE_EXIST],
                Content = _siteFileExist.Layout
            };

            TabPage _pageFileFilter = new TabPage
            {
                Text = FTPRushCore.Settings.Options.Lang[L.FILE_FILTER],
                Content = _siteFileFilter.Layout
            };
            _pageBookmark = new TabPage
            {
                Text = FTPRushCore.Settings.Options.Lang[L.BOOKMARK],
                Content = _siteBookMark.Layout
            };

            tabControl.Pages.Add(_pageGeneral);
            tabControl.Pages.Add(_pageFileExist);
            tabControl.Pages.Add(_pageFileFilter);
            tabControl.Pages.Add(_pageBookmark);

            // With no Server the pages have nothing to edit, so the whole tab control is disabled
            // instead of the individual fields.
            if (SiteItem.Server == null)
            {
                tabControl.Enabled = false;
            }

            //窗体长度
            group = new Panel { Width = SiteManagerDialog.TAB_WIDTH, Content = tabControl, Padding = new Padding(0, 0, 0, 1) };
            // The wrapping panel fixes the width to SiteManagerDialog.TAB_WIDTH and adds one pixel
            // of padding below the tabs.
            return group;
        }

        /// <summary>
        /// Only the general page is validated. An entry without a Server always passes.
        /// </summary>
        public bool Check()
        {
            if (SiteItem.Server == null)
            {
                return true;
            }
            return _siteGeneral.Check();
        }

        /// <summary>
        /// Finds the bookmark tab by reference rather than by a fixed index, so the tab order can
        /// change. It needs Generate to have built tabControl.
        /// </summary>
        public void SelectBookMark()
        {
            tabControl.SelectedIndex = tabControl.Pages.IndexOf(_pageBookmark);
        }
    }
}
