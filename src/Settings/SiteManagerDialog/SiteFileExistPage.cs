/*
 * Builds a per-site settings page that decides what happens when a transfer target already exists,
 * with separate choices for transfers to local, from local and between servers. Each of the three
 * directions has three dropdowns, one each for a target that is smaller, the same size or larger.
 * The constructor fills the dropdowns from the server's TargetExistRules entries and ties the
 * enabled state of all three groups to the override checkbox. Save writes the same nine selections
 * and the checkbox back to the server. Both the constructor and Save index the rules by
 * TargetPosition and convert between dropdown index and TargetExist.
 */
using FTPRushCore.Models;
using FTPRushCore.Settings;
using Eto.Forms;
using Eto.Drawing;

namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    class SiteFileExistPage :SitePage
    {
        /// <summary>
        /// Its checked state is saved to OverwriteGlobalFileExistRules, and it enables or disables
        /// all three groups of dropdowns.
        /// </summary>
        CheckBox checkBox;
        /// <summary>
        /// Nine dropdowns, one for each pair of transfer direction and size comparison; each
        /// SelectedIndex is stored as a TargetExist value.
        /// </summary>
        DropDown smallDrop_fromlocal;
        DropDown sameDrop_fromlocal;
        DropDown largeDrop_fromlocal;
        DropDown smallDrop_tolocal;
        DropDown sameDrop_tolocal;
        DropDown largeDrop_tolocal;
        DropDown smallDrop_fromServer;
        DropDown sameDrop_fromServer;
        DropDown largeDrop_fromServer;

        public SiteFileExistPage(Server server) : base(server)
        {
            checkBox = new CheckBox() { Text = Options.Lang[L.RULE_OVERWRITE_FILE_EXIST_RULE] };

            // Every dropdown gets the same five items in the same order because load and save cast
            // directly between SelectedIndex and TargetExist. Item position n stands for the enum
            // member whose value is n, so reordering or inserting an item changes what gets saved.
            smallDrop_fromlocal = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            smallDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.RULE_SKIP]);

            sameDrop_fromlocal = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            sameDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.RULE_SKIP]);

            largeDrop_fromlocal = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            largeDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.RULE_SKIP]);

            smallDrop_tolocal = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            smallDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.RULE_SKIP]);

            sameDrop_tolocal = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            sameDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.RULE_SKIP]);

            largeDrop_tolocal = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            largeDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.RULE_SKIP]);

            smallDrop_fromServer = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            smallDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            smallDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            smallDrop_fromServer.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            smallDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            smallDrop_fromServer.Items.Add(Options.Lang[L.RULE_SKIP]);

             sameDrop_fromServer = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            sameDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            sameDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            sameDrop_fromServer.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            sameDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            sameDrop_fromServer.Items.Add(Options.Lang[L.RULE_SKIP]);

            largeDrop_fromServer = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            largeDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE]);
            largeDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE_BIGGER]);
            largeDrop_fromServer.Items.Add(Options.Lang[L.RULE_SKIP_SMALLER]);
            largeDrop_fromServer.Items.Add(Options.Lang[L.RULE_OVERWRITE_SMALLER]);
            largeDrop_fromServer.Items.Add(Options.Lang[L.RULE_SKIP]);

            // One group per transfer direction; each group's content is a three-row table built
            // below.
            GroupBox groupTransferFromLocal = new GroupBox() { Text = Options.Lang[L.TRANSFER_FILE_FROM_LOCAL] };
            GroupBox groupTransfertoLocal = new GroupBox() { Text = Options.Lang[L.TRANSFER_FILE_TO_LOCAL] };
            GroupBox groupTransferfromServer = new GroupBox() { Text = Options.Lang[L.TRANSFER_FILE_FROM_SERVER] };

            // The override checkbox is the first row, above the three groups it controls.
            Layout.AddRow(checkBox);

            // A colon is appended and the text is right-aligned so each label ends next to its
            // dropdown; the widths are evened out further down.
            Label labelSmallerFromLocal = new Label() { Text = Options.Lang[L.TARGET_IS_SMALLER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Label labelSameFromLocal = new Label() { Text = Options.Lang[L.TARGET_IS_SAME] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Label labelLargerFromLocal = new Label() { Text = Options.Lang[L.TARGET_IS_LARGER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

            Label labelSmallerToLocal = new Label() { Text = Options.Lang[L.TARGET_IS_SMALLER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Label labelSameToLocal = new Label() { Text = Options.Lang[L.TARGET_IS_SAME] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Label labelLargerToLocal = new Label() { Text = Options.Lang[L.TARGET_IS_LARGER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

            Label labelSmallerFromServer = new Label() { Text = Options.Lang[L.TARGET_IS_SMALLER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Label labelSameFromServer = new Label() { Text = Options.Lang[L.TARGET_IS_SAME] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            Label labelLargerFromServer = new Label() { Text = Options.Lang[L.TARGET_IS_LARGER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };

            // Holds 10 pixels of horizontal and vertical spacing between the label column and the
            // dropdown column and between rows.
            var tablefromlocal = new DynamicLayout() { DefaultSpacing = new Size(10, 10) };
            tablefromlocal.AddRow(labelSmallerFromLocal, smallDrop_fromlocal);
            tablefromlocal.AddRow(labelSameFromLocal, sameDrop_fromlocal);
            tablefromlocal.AddRow(labelLargerFromLocal, largeDrop_fromlocal);
                        
            // A null item in an Eto DynamicLayout takes up the leftover space, so the three rows
            // stay packed at the top of the group.
            tablefromlocal.Add(null);

            groupTransferFromLocal.Content = tablefromlocal;

            var tabletoLocal = new DynamicLayout() { DefaultSpacing = new Size(10, 10) };
            tabletoLocal.AddRow(labelSmallerToLocal, smallDrop_tolocal);
            tabletoLocal.AddRow(labelSameToLocal, sameDrop_tolocal);
            tabletoLocal.AddRow(labelLargerToLocal, largeDrop_tolocal);

            tabletoLocal.Add(null);
            groupTransfertoLocal.Content = tabletoLocal;

            var tablefromServer = new DynamicLayout() { DefaultSpacing = new Size(10, 10) };
            tablefromServer.AddRow(labelSmallerFromServer, smallDrop_fromServer);
            tablefromServer.AddRow(labelSameFromServer, sameDrop_fromServer);
            tablefromServer.AddRow(labelLargerFromServer, largeDrop_fromServer);

            tablefromServer.Add(null);
            groupTransferfromServer.Content = tablefromServer;

            // All nine labels get the width of the widest text so the dropdown columns line up
            // across the three groups. For example, measured widths of 61.2, 70.4 and 55.0 round
            // up to 62, 71 and 55, so the maximum is 71 and each label gets a width of 76.
            var labels = new Label[] { labelSmallerFromLocal, labelSameFromLocal, labelLargerFromLocal, labelSmallerToLocal, labelSameToLocal, labelLargerToLocal, labelSmallerFromServer, labelSameFromServer, labelLargerFromServer };
            int maxwidth = 0;
            foreach (var label in labels)
            {
                 // MeasureString returns a fractional size, and Ceiling rounds it up to whole
                 // pixels so the widest text is not clipped.
                 var s = Size.Ceiling(label.Font.MeasureString(label.Text));
                maxwidth = s.Width>maxwidth? s.Width : maxwidth;
            }
            foreach (var label in labels)
            {
                // The extra 5 pixels leave a small gap before the dropdown.
                label.Width = maxwidth + 5;
            }

            // The groups appear in this order on the page: to local, from local, then server to
            // server.
            Layout.AddRow(groupTransfertoLocal);
            Layout.AddRow(groupTransferFromLocal);
            Layout.AddRow(groupTransferfromServer);

            // Toggles all three groups together whenever the checkbox changes.
            checkBox.CheckedChanged += (sendr, e) => {
                groupTransferFromLocal.Enabled = checkBox.Checked.Value;
                groupTransfertoLocal.Enabled = checkBox.Checked.Value;
                groupTransferfromServer.Enabled = checkBox.Checked.Value;
            };

            // Without a server, the dropdowns keep their initial selection and the checkbox keeps
            // its default state.
            if(ServerItem != null)
            {
                checkBox.Checked = ServerItem.OverwriteGlobalFileExistRules;

                // TargetExistRules is indexed by the integer value of TargetPosition; each entry
                // holds one rule per size comparison, and the enum value becomes the dropdown
                // index.
                smallDrop_fromlocal.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSmaller;
                sameDrop_fromlocal.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSame;
                largeDrop_fromlocal.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsLarger;

                smallDrop_tolocal.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSmaller;
                sameDrop_tolocal.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSame;
                largeDrop_tolocal.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsLarger;

                smallDrop_fromServer.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSmaller;
                sameDrop_fromServer.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSame;
                largeDrop_fromServer.SelectedIndex = (int)ServerItem.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsLarger;
            }

            // Applies the enabled state explicitly because the handler above runs only when the
            // checked state changes, for example not when ServerItem is null. Checked is a
            // nullable bool, and Value requires it to hold a value.
            groupTransferFromLocal.Enabled = checkBox.Checked.Value;
            groupTransfertoLocal.Enabled = checkBox.Checked.Value;
            groupTransferfromServer.Enabled = checkBox.Checked.Value;
        }


        /// <summary>
        /// Writes every control back using the same TargetPosition and index mapping used when
        /// loading; nothing is written when ServerItem is null.
        /// </summary>
        public override void Save()
        {
            if (ServerItem != null)
            { 

            ServerItem.OverwriteGlobalFileExistRules = checkBox.Checked.Value;

            // Casting the dropdown index back to TargetExist relies on the item order fixed in the
            // constructor.
            ServerItem.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSmaller = (TargetExist)smallDrop_fromlocal.SelectedIndex;
            ServerItem.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSame = (TargetExist)sameDrop_fromlocal.SelectedIndex;
            ServerItem.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsLarger = (TargetExist)largeDrop_fromlocal.SelectedIndex;

            ServerItem.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSmaller = (TargetExist)smallDrop_tolocal.SelectedIndex;
            ServerItem.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSame = (TargetExist)sameDrop_tolocal.SelectedIndex;
            ServerItem.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsLarger = (TargetExist)largeDrop_tolocal.SelectedIndex;

            ServerItem.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSmaller = (TargetExist)smallDrop_fromServer.SelectedIndex;
            ServerItem.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSame = (TargetExist)sameDrop_fromServer.SelectedIndex;
            ServerItem.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsLarger = (TargetExist)largeDrop_fromServer.SelectedIndex;
            }
        }
    }
}
