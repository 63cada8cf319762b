/*
 * Shows one of the transfer manager's finished-transfer collections in a sortable grid that allows
 * selecting several rows, with columns for display text, source, target and size. The two
 * subclasses differ only in which collection, successful or skipped, they pass to the protected
 * constructor. SetLanguage fills the column headers from Options.Lang; the constructor calls it
 * once, and it can be called again to relabel them.
 */
using System.Collections.ObjectModel;
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushCore.Transfer;

namespace FTPRushDesktop
{
    /// <summary>
    /// Read-only grid over one of the transfer manager's finished lists; the bottom view's
    /// successful and skipped tabs.
    /// </summary>
    public class FinishedTransferView : Panel
    {
        GridView gridview;

        protected FinishedTransferView(ObservableCollection<TransferItem> items)
        {
            gridview = new GridView { AllowMultipleSelection = true };
            gridview.Columns.Add(new GridColumn
            {
                DataCell = new ImageTextCell
                {
                    TextBinding = Binding.Property<TransferItem, string>(r => r.DisplayText)
                },
                Sortable = true
            });
            gridview.Columns.Add(new GridColumn { DataCell = new TextBoxCell("SourceName"), Sortable = true });
            gridview.Columns.Add(new GridColumn { DataCell = new TextBoxCell("TargetName"), Sortable = true });
            gridview.Columns.Add(new GridColumn { DataCell = new TextBoxCell("DisplaySize"), Sortable = true });
            // The collection itself becomes the data store, so the grid's rows follow items the
            // manager adds or removes without being reloaded here.
            gridview.DataStore = items;
            SetLanguage();
            Content = gridview;
        }

        public void SetLanguage()
        {
            // The indexes match the order in which the constructor adds the columns, so adding or
            // reordering a column means changing this mapping too.
            gridview.Columns[0].HeaderText = Options.Lang[L.File];
            gridview.Columns[1].HeaderText = Options.Lang[L.Source];
            gridview.Columns[2].HeaderText = Options.Lang[L.Target];
            gridview.Columns[3].HeaderText = Options.Lang[L.Size];
        }
    }

    public class SuccessfulTransferView : FinishedTransferView
    {
        public SuccessfulTransferView() : base(TransferManager.Instance().GetSuccessfulItems())
        {
        }
    }

    public class SkippedTransferView : FinishedTransferView
    {
        public SkippedTransferView() : base(TransferManager.Instance().GetSkippedItems())
        {
        }
    }
}
