using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Settings.OptionDialog;
using System.Collections.Generic;

namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    class SiteFileFilterPage :SitePage
    {
        CheckBox checkBox;
        List<RushFileFilter> _rushFileFilters { get; set; }

        public override void Save()
        {
            if (ServerItem != null)
            {
                ServerItem.IncludeGlobalFileFilter = checkBox.Checked.Value;
                ServerItem.FileFilters = _rushFileFilters;
            }
        }
    }
}
