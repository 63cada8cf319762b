/*
 * Edits a proxy server entry: name, SOCKS5 or HTTP type, host, port, user name and password. When
 * the constructor receives an existing Proxy, that same object becomes the Proxy property and
 * fills the controls, and an edit icon is shown. Otherwise a new Proxy supplies the starting
 * values and an add icon is shown. Nothing is written back while the user types: only a confirmed
 * OK copies the fields into Proxy and sets ResultOK, so Cancel leaves the object unchanged.
 */
using Eto.Drawing;
using Eto.Forms;
using FTPRushCore.Models;
using FTPRushCore.Settings;
using FTPRushDesktop.Controls;

namespace FTPRushDesktop.Settings.OptionDialog
{
    /// <summary>
    /// 添加和编辑代理服务器对话框
    /// </summary>
    public class AddProxyDialog : Dialog
    {
        /// <summary>
        /// Used both for the input-box width calculation and for SetWindowLocation, so changing it
        /// affects both.
        /// </summary>
        private const int WIDTH = 500;

        /// <summary>
        /// 返回是否按了确定按钮
        /// </summary>
        public bool ResultOK { get; set; }

        /// <summary>
        /// 获取或者设置代理服务器的对象
        /// </summary>
        public Proxy Proxy { get; set; } = new Proxy();

        public AddProxyDialog(Proxy proxy = null)
        {
            // The passed object is kept by reference, so a confirmed edit changes the caller's
            // instance in place.
            if (proxy != null)
            {
                this.Proxy = proxy;
                this.Icon = Icon.FromResource("FTPRushDesktop.Images.edit.ico");
            }
            else
            {
                this.Icon = Icon.FromResource("FTPRushDesktop.Images.add.ico");
            }

            DynamicLayout layout = new DynamicLayout()
            {
                DefaultSpacing = new Size(10, 10),
                Padding = new Padding(10, 20)
            };

            Label labelProxyName = new Label()
            {
                Text = Options.Lang[L.ProxyName] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };

            Label label_Type = new Label()
            {
                Text = Options.Lang[L.ProxyType] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label label_Host = new Label()
            {
                Text = Options.Lang[L.ServerAddress] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label label_Port = new Label()
            {
                Text = Options.Lang[L.ServerPort] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label label_User = new Label()
            {
                Text = Options.Lang[L.Username] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Label label_Pwd = new Label()
            {
                Text = Options.Lang[L.Password] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            // All six labels get the widest measured text width plus 5, so the label columns line
            // up across rows.
            Label[] labels = new Label[] { labelProxyName, label_Type, label_Host, label_Port, label_User, label_Pwd };
            int width = 0;
            foreach (var item in labels)
            {
                width = Eto.Drawing.Size.Ceiling(item.Font.MeasureString(item.Text)).Width > width ?
                    Eto.Drawing.Size.Ceiling(item.Font.MeasureString(item.Text)).Width : width;
            }
            foreach (var item in labels)
            {
                item.Width = width + 5;
            }

            var textProxyName = new TextBox()
            {
                Text = this.Proxy.Name,
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            DropDown comboBoxType = new DropDown()
            {
                Height = OptionsDialog.CONTROL_HEIGHT,
            };
            comboBoxType.Items.Add(Options.Lang[L.ProxyTypeSOCKS5]);
            comboBoxType.Items.Add(Options.Lang[L.ProxyTypeHTTP]);
            // Index 0 is SOCKS5 and index 1 is HTTP, matching the order the items were added; any
            // type other than SOCKS5 selects HTTP.
            comboBoxType.SelectedIndex = Proxy.Type == ProxyType.SOCKS5 ? 0 : 1;

            // Divides what is left of WIDTH, after two label columns and 50 of margin, between the
            // two input columns. With labels 85 wide, (500 - 170 - 50) / 2 gives 140 per box, and
            // integer division drops any half.
            var actualWidth = (WIDTH - 2 * label_Host.Width - 50) / 2;
            var textProxyHost = new TextBox()
            {
                Text = this.Proxy.Host,
                Width = actualWidth,
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            // The port is shown as text and is only parsed back when OK is pressed.
            var textProxyPort = new TextBox()
            {
                Text = this.Proxy.Port.ToString(),
                Width = actualWidth,
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            var textProxyUser = new TextBox()
            {
                Text = this.Proxy.Username,
                Width = actualWidth,
                Height = OptionsDialog.CONTROL_HEIGHT
            };
            var textProxyPass = new PasswordBox()
            {
                Text = this.Proxy.Password,
                Width = actualWidth,
                Height = OptionsDialog.CONTROL_HEIGHT
            };

            layout.AddSeparateRow(labelProxyName, textProxyName);
            // The empty rows add vertical space around the separator line.
            layout.AddSeparateRow(null);
            layout.AddSeparateRow(new Line());
            layout.AddSeparateRow(null);

            layout.AddSeparateRow(label_Type, comboBoxType);
            // Host and port share one row, and user and password share the next, giving two
            // label-and-box pairs per row.
            layout.AddSeparateRow(label_Host, textProxyHost, label_Port, textProxyPort);
            layout.AddSeparateRow(label_User, textProxyUser, label_Pwd, textProxyPass);

            Button buttonOK = new Button()
            {
                Text = Options.Lang[L.OK],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.Yes,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            Button buttonCancel = new Button()
            {
                Text = Options.Lang[L.Cancel],
                Height = OptionsDialog.BUTTON_HEIGHT,
                Width = OptionsDialog.BUTTON_WIDTH,
                Image = ImageManager.No,
                BackgroundColor = Colors.Transparent,
                Flat = false
            };
            buttonOK.Click += (b, e) =>
            {
                // Checks run in order: name, then host, then port. The first failure shows a
                // message, moves focus to the offending box and keeps the dialog open.
                if (textProxyName.Text == string.Empty)
                {
                    MessageBox.Show(this, Options.Lang[L.BookmarkNameEmpty], MessageBoxType.Information);
                    textProxyName.Focus();
                    return;
                }
                if (textProxyHost.Text == string.Empty)
                {
                    MessageBox.Show(this, Options.Lang[L.ServerAddressEmpty], MessageBoxType.Information);
                    textProxyHost.Focus();
                    return;
                }
                // The port must parse as an integer from 1 to 65535, so for example 0, 70000 or
                // 21a are refused.
                if (!int.TryParse(textProxyPort.Text, out int port) || port < 1 || port > 65535)
                {
                    MessageBox.Show(this, Options.Lang[L.ServerPort] + " :1-65535", Options.Lang[L.InvalidPort], MessageBoxType.Information);
                    textProxyPort.Focus();
                    return;
                }

                // Fields are copied only after every check passes, so a rejected OK leaves Proxy
                // unchanged.
                this.Proxy.Name = textProxyName.Text;
                this.Proxy.Host = textProxyHost.Text;
                // The text already passed TryParse above, so this parse yields the same validated
                // port.
                this.Proxy.Port = int.Parse(textProxyPort.Text);
                this.Proxy.Username = textProxyUser.Text;
                this.Proxy.Password = textProxyPass.Text;
                // The reverse of the mapping used to fill the drop-down: any index other than 0 is
                // stored as HTTP.
                this.Proxy.Type = comboBoxType.SelectedIndex == 0 ? ProxyType.SOCKS5 : ProxyType.HTTP;

                ResultOK = true; // 返回ok
                this.Close();
            };
            buttonCancel.Click += (b, e) =>
            {
                ResultOK = false;
                this.Close();
            };
            // The empty row adds space above the buttons, and the null neighbours in the next row
            // centre them.
            layout.AddSeparateRow(null);
            layout.AddSeparateRow(null, buttonOK, buttonCancel, null);

            this.Content = layout;

            this.SetWindowLocation(WIDTH, 200);
        }
    }
}
