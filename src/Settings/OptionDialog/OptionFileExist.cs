/*
 * Lets the user choose what happens, for each of three transfer directions, when the target file
 * already exists and is smaller, the same or larger. Generate builds three group boxes of three
 * drop-downs each and selects entries from Options.Setting.TargetExistRules, indexed by
 * TargetPosition. It keeps all nine drop-downs in fields. Save later casts each SelectedIndex back
 * to TargetExist and writes it to the same rule slot, so the item order in each drop-down must
 * match the numeric order of TargetExist. Generate must run before Save, because the fields stay
 * null until then.
 */
using Eto.Forms;
using Eto.Drawing;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;

namespace FTPRushDesktop.Settings.OptionDialog
{
    class OptionFileExist : Section
    {
        /// <summary>
        /// Drop-downs for local-to-server transfers, one per size comparison; each is assigned in
        /// Generate and read back in Save.
        /// </summary>
        private DropDown smallDrop_fromlocal;

        private DropDown sameDrop_fromlocal;

        private DropDown largeDrop_fromlocal;

        /// <summary>
        /// The same three comparisons for server-to-local transfers, bound to the ServerToLocal
        /// rule slot.
        /// </summary>
        private DropDown smallDrop_tolocal;
        private DropDown sameDrop_tolocal;
        private DropDown largeDrop_tolocal;

        /// <summary>
        /// The same three comparisons for server-to-server transfers, bound to the ServerToServer
        /// rule slot.
        /// </summary>
        private DropDown smallDrop_serverToserver;
        private DropDown sameDrop_serverToserver;
        private DropDown largeDrop_serverToserver;

        /// <summary>
        /// Writes all nine choices, one rule object per direction, casting each index directly
        /// without any range check. For example, index 2 becomes the TargetExist value numbered 2,
        /// which pairs with the third item added in Generate.
        /// </summary>
        public override void Save()
        {
            Options.Setting.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSmaller   = (TargetExist)smallDrop_fromlocal.SelectedIndex;
            Options.Setting.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSame       = (TargetExist)sameDrop_fromlocal.SelectedIndex;
            Options.Setting.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsLarger     = (TargetExist)largeDrop_fromlocal.SelectedIndex;

            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSmaller    = (TargetExist)smallDrop_tolocal.SelectedIndex;
            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSame        = (TargetExist)sameDrop_tolocal.SelectedIndex;
            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsLarger      = (TargetExist)largeDrop_tolocal.SelectedIndex;

            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSmaller    = (TargetExist)smallDrop_serverToserver.SelectedIndex;
            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSame        = (TargetExist)sameDrop_serverToserver.SelectedIndex;
            Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsLarger      = (TargetExist)largeDrop_serverToserver.SelectedIndex;
            // base.Save runs only after every rule in Options.Setting has been updated.
            base.Save();

        }
        /// <summary>
        /// Loads the section icon from an embedded resource and scales it to 16 by 16.
        /// </summary>
        public override Image GetImage()
        {
            return Bitmap.FromResource("FTPRushDesktop.Images.exist.png").WithSize(16, 16);
        }

        /// <summary>
        /// Gives the localized section title; the same key is reused for the caption at the top of
        /// the page.
        /// </summary>
        public override string GetText()
        {
            return Options.Lang[L.txt_if_target_exist];
        }

        public override Control Generate()
        {
            // The outer layout holds the three direction groups, one per row.
            DynamicLayout layout = new DynamicLayout() { Padding = 10, DefaultSpacing = new Size(10, 10) };

            GroupBox groupLocalToServer = new GroupBox()
            {
                Text = Options.Lang[L.txt_to_server]
            };
            // These right-aligned labels get their final width later, when all nine labels are
            // made equally wide.
            Label localToserver1 = new Label()
            {
                Text = Options.Lang[L.txt_smaller] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Label localToserver2 = new Label()
            {
                Text = Options.Lang[L.txt_same] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label localToserver3 = new Label()
            {
                Text = Options.Lang[L.txt_larger] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            smallDrop_fromlocal = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            // Keep these five items in the same order in every drop-down, because an item's
            // position is both the value loaded from and the value saved to TargetExist.
            smallDrop_fromlocal.Items.Add(Options.Lang[L.txt_cover]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.txt_smart_compare]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.txt_skip]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.txt_cover_no_large]);
            smallDrop_fromlocal.Items.Add(Options.Lang[L.txt_ask_me]);

            sameDrop_fromlocal = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            sameDrop_fromlocal.Items.Add(Options.Lang[L.txt_cover]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.txt_smart_compare]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.txt_skip]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.txt_cover_no_large]);
            sameDrop_fromlocal.Items.Add(Options.Lang[L.txt_ask_me]);

            largeDrop_fromlocal = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            largeDrop_fromlocal.Items.Add(Options.Lang[L.txt_cover]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.txt_smart_compare]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.txt_skip]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.txt_cover_no_large]);
            largeDrop_fromlocal.Items.Add(Options.Lang[L.txt_ask_me]);

            // Selects the stored action for each comparison by casting the enum value to its
            // position in the item list.
            smallDrop_fromlocal.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSmaller;
            sameDrop_fromlocal.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsSame;
            largeDrop_fromlocal.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.LocalToServer].TargetIsLarger;

            DynamicLayout localToServerLayout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 10)
            };

            localToServerLayout.AddRow(localToserver1, smallDrop_fromlocal);
            localToServerLayout.AddRow(localToserver2, sameDrop_fromlocal);
            localToServerLayout.AddRow(localToserver3, largeDrop_fromlocal);
            // The trailing null row takes any spare height, so the three rows stay at the top of
            // the group.
            localToServerLayout.Add(null);

            // 内容为嵌套表格
            groupLocalToServer.Content = localToServerLayout;

            GroupBox groupServerToLocal = new GroupBox()
            {
                Text = Options.Lang[L.txt_to_local]
            };
            
            Label serverToLocal1 = new Label()
            {
                Text = Options.Lang[L.txt_smaller] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Label serverToLocal2 = new Label()
            {
                Text = Options.Lang[L.txt_same] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label serverToLocal3 = new Label()
            {
                Text = Options.Lang[L.txt_larger] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Built the same way as the local-to-server drop-downs, but bound to the ServerToLocal
            // rule.
            smallDrop_tolocal = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            smallDrop_tolocal.Items.Add(Options.Lang[L.txt_cover]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.txt_smart_compare]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.txt_skip]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.txt_cover_no_large]);
            smallDrop_tolocal.Items.Add(Options.Lang[L.txt_ask_me]);

            sameDrop_tolocal = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            sameDrop_tolocal.Items.Add(Options.Lang[L.txt_cover]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.txt_smart_compare]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.txt_skip]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.txt_cover_no_large]);
            sameDrop_tolocal.Items.Add(Options.Lang[L.txt_ask_me]);

            largeDrop_tolocal = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            largeDrop_tolocal.Items.Add(Options.Lang[L.txt_cover]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.txt_smart_compare]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.txt_skip]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.txt_cover_no_large]);
            largeDrop_tolocal.Items.Add(Options.Lang[L.txt_ask_me]);

            smallDrop_tolocal.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSmaller;
            sameDrop_tolocal.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsSame;
            largeDrop_tolocal.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.ServerToLocal].TargetIsLarger;

            DynamicLayout serverToLocalLayout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 10)
            };

            serverToLocalLayout.AddRow(serverToLocal1, smallDrop_tolocal);
            serverToLocalLayout.AddRow(serverToLocal2, sameDrop_tolocal);
            serverToLocalLayout.AddRow(serverToLocal3, largeDrop_tolocal);
            serverToLocalLayout.Add(null);

            // 内容为嵌套表格
            groupServerToLocal.Content = serverToLocalLayout;

            // The third group follows the same pattern, using the TargetPosition.ServerToServer
            // rule slot.
            GroupBox groupServerToServer = new GroupBox()
            {
                Text = Options.Lang[L.txt_server_to_server]
            };

            Label serverToServer1 = new Label()
            {
                Text = Options.Lang[L.txt_smaller] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Label serverToServer2 = new Label()
            {
                Text = Options.Lang[L.txt_same] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label serverToServer3 = new Label()
            {
                Text = Options.Lang[L.txt_larger] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            smallDrop_serverToserver = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            smallDrop_serverToserver.Items.Add(Options.Lang[L.txt_cover]);
            smallDrop_serverToserver.Items.Add(Options.Lang[L.txt_smart_compare]);
            smallDrop_serverToserver.Items.Add(Options.Lang[L.txt_skip]);
            smallDrop_serverToserver.Items.Add(Options.Lang[L.txt_cover_no_large]);
            smallDrop_serverToserver.Items.Add(Options.Lang[L.txt_ask_me]);

            sameDrop_serverToserver = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            sameDrop_serverToserver.Items.Add(Options.Lang[L.txt_cover]);
            sameDrop_serverToserver.Items.Add(Options.Lang[L.txt_smart_compare]);
            sameDrop_serverToserver.Items.Add(Options.Lang[L.txt_skip]);
            sameDrop_serverToserver.Items.Add(Options.Lang[L.txt_cover_no_large]);
            sameDrop_serverToserver.Items.Add(Options.Lang[L.txt_ask_me]);

            largeDrop_serverToserver = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            largeDrop_serverToserver.Items.Add(Options.Lang[L.txt_cover]);
            largeDrop_serverToserver.Items.Add(Options.Lang[L.txt_smart_compare]);
            largeDrop_serverToserver.Items.Add(Options.Lang[L.txt_skip]);
            largeDrop_serverToserver.Items.Add(Options.Lang[L.txt_cover_no_large]);
            largeDrop_serverToserver.Items.Add(Options.Lang[L.txt_ask_me]);

            // A rule changed here only reaches Options.Setting when Save is called; closing
            // without Save leaves the stored values untouched.
            smallDrop_serverToserver.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSmaller;
            sameDrop_serverToserver.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsSame;
            largeDrop_serverToserver.SelectedIndex = (int)Options.Setting.TargetExistRules[(int)TargetPosition.ServerToServer].TargetIsLarger;

            DynamicLayout serverToServerLayout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 10)
            };

            serverToServerLayout.AddRow(serverToServer1, smallDrop_serverToserver);
            serverToServerLayout.AddRow(serverToServer2, sameDrop_serverToserver);
            serverToServerLayout.AddRow(serverToServer3, largeDrop_serverToserver);
            serverToServerLayout.Add(null);

            // 内容为嵌套表格
            groupServerToServer.Content = serverToServerLayout;

            // All nine labels are gathered so their widths can be made equal across the three
            // groups, which keeps the drop-down columns aligned.
            Label[] labels = new Label[] { localToserver1, localToserver2, localToserver3, serverToLocal1, serverToLocal2, serverToLocal3, serverToServer1, serverToServer2, serverToServer3 };
            int maxTextCompareLabelWidth = 0;
            foreach (Label label in labels)
            {
                // Measures each label's text in its own font, rounds up to whole units and keeps
                // the largest. For measured widths of 38.2, 41.7 and 40.0, the rounded values are
                // 39, 42 and 40, so the maximum becomes 42. Each text is measured twice per pass.
                maxTextCompareLabelWidth = (Size.Ceiling((label.Font.MeasureString(label.Text)))).Width > maxTextCompareLabelWidth ? (Size.Ceiling((label.Font.MeasureString(label.Text)))).Width : maxTextCompareLabelWidth;
            }
            foreach (Label label in labels)
            {
                // Each label gets the shared maximum plus a 5-unit margin, which is 47 in the
                // example above.
                label.Width = maxTextCompareLabelWidth + 5;
            }

            // The groups appear server-to-local first, then local-to-server, then
            // server-to-server, which differs from the order they were built. Each drop-down still
            // maps to its own rule slot, so this display order does not affect what is saved.
            layout.AddRow(groupServerToLocal);
            layout.AddRow(groupLocalToServer);
            layout.AddRow(groupServerToServer);

            // The returned layout places a caption with the section title above a frame of width
            // OptionsDialog.RIGHT_WIDTH that holds the groups.
            return new DynamicLayout()
            {
                Rows =
                {
                    new Caption(Options.Lang[L.txt_if_target_exist],25),
                    new Frame( layout, OptionsDialog.RIGHT_WIDTH ),
                }
            };

        }
    }
}
