/*
 * Edits the general connection settings of one Server: protocol, remember-token option, host,
 * port, encryption mode, credentials, default local and remote directories, proxy and notes. The
 * constructor builds and sizes the controls, fills the protocol and proxy lists, adds the rows to
 * the inherited Layout and loads the Server's values. SelectProtocol then shows or hides fields
 * and refills the mode list for the chosen protocol. The handlers share the _portChanged flag:
 * while it is false, a protocol or mode change overwrites the port with that choice's default, and
 * typing in the port box stops this. Save copies the controls back into the Server, and Check
 * validates the visible port and host.
 */
namespace FTPRushDesktop.Settings.SiteManagerDialog
{
    using Eto.Drawing;
    using Eto.Forms;
    using FTPRushCore;
    using FTPRushCore.Models;
    using FTPRushCore.Protocol;
    using FTPRushCore.Settings;
    using System;

    internal class SiteGeneralPage : SitePage
    {
        private TextBox textboxHost;
        private Label labelHost;
        private TextBox textboxPort;
        private Label labelPort;
        private TextBox textboxUserName;
        private Label labelUser;
        private PasswordBox textboxPassword;
        private Label labelPass;
        private DropDown comboBoxProtocol;
        private Label labelProtocol;
        private CheckBox checkBoxRemeberToken;
        private DropDown comboFTPEncrypt;
        private Label labelFTPEncrypt;
        private TextArea textNotes;
        private Label labelNotes;
        private Label labelLocalDir;
        private Label labelRemoteDir;
        private TextBox textLocalDir;
        private TextBox textRemoteDir;
        private Button buttonBrowse;
        private Label labelProxy;
        private DropDown comboxProxy;
        /// <summary>
        /// True once the user has typed into the port box, and also during loading. While it is
        /// true, protocol and mode changes keep the port text as it is.
        /// </summary>
        private bool _portChanged;
        private Label empty_label;

        public SiteGeneralPage(FTPRushCore.Models.Server server)
            : base(server)
        {
            this.textboxHost = new TextBox() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.labelHost = new Label { Text = FTPRushCore.Settings.Options.Lang[L.HOST] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            this.textboxPort = new TextBox() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.labelPort = new Label { Text = FTPRushCore.Settings.Options.Lang[L.PORT] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            this.textboxUserName = new TextBox() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.labelUser = new Label { Text = FTPRushCore.Settings.Options.Lang[L.USER] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            this.textboxPassword = new PasswordBox() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.labelPass = new Label { Text = FTPRushCore.Settings.Options.Lang[L.PASSWORD] + ":", TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
            this.comboBoxProtocol = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.labelProtocol = new Label
            {
                Text = FTPRushCore.Settings.Options.Lang[L.PROTOCOL] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            this.checkBoxRemeberToken = new CheckBox() { Text = FTPRushCore.Settings.Options.Lang[L.REMEMBER_TOKEN], Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.comboFTPEncrypt = new DropDown { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.labelFTPEncrypt = new Label { 
                Text = FTPRushCore.Settings.Options.Lang[L.MODE] + ":", TextAlignment = TextAlignment.Right, 
                VerticalAlignment = VerticalAlignment.Center 
            };
            this.textNotes = new TextArea();
            this.labelNotes = new Label
            {
                Text = FTPRushCore.Settings.Options.Lang[L.COMMENTS] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            this.labelLocalDir = new Label
            {
                Text = FTPRushCore.Settings.Options.Lang[L.DEFAULT_LOCAL_DIR] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            this.labelRemoteDir = new Label
            {
                Text = FTPRushCore.Settings.Options.Lang[L.DEFAULT_REMOTE_DIR] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            this.textLocalDir = new TextBox() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.textRemoteDir = new TextBox() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            this.buttonBrowse = new Button()
            {
                ToolTip = FTPRushCore.Settings.Options.Lang[L.BROWSE],
                Image = Bitmap.FromResource("FTPRushDesktop.Images.folder.png").WithSize(24, 24),
                Width = 30,
                Height = SiteManagerDialog.CONTROL_HEIGHT,
                BackgroundColor = SystemColors.ControlBackground,
                ImagePosition = ButtonImagePosition.Overlay
            };
            this.labelProxy = new Label()
            {
                Text = FTPRushCore.Settings.Options.Lang[L.PROXY] + ":",
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            this.comboxProxy = new DropDown() { Height = SiteManagerDialog.CONTROL_HEIGHT };
            // Starts as true so that the SelectProtocol call during loading keeps the stored port.
            // It is cleared only after the Server's values have been loaded.
            this._portChanged = true;
            this.empty_label = new Label();

            // The label column width is the widest label text measured in its own font and rounded
            // up, plus 5. For example, measured widths of 40 and 63.2 become 64, and every label
            // gets width 69.
            Label[] labels = new Label[] { this.labelHost, this.labelPort, this.labelUser, this.labelPass, this.labelProtocol, this.labelFTPEncrypt, this.labelLocalDir, this.labelRemoteDir, this.labelProxy, this.labelNotes };
            int width = 0;
            foreach (Label label in labels)
            {
                width = (Size.Ceiling(label.Font.MeasureString(label.Text)).Width > width) ? Size.Ceiling(label.Font.MeasureString(label.Text)).Width : width;
            }
            foreach (Label label in labels)
            {
                label.Width = width + 5;
            }
            // Any typed input counts as a user-chosen port, even if the text is later restored, so
            // automatic port defaults stop for the rest of the dialog.
            this.textboxPort.TextInput += delegate(object obj, TextInputEventArgs e)
            {
                this._portChanged = true;
            };
            // Each protocol description becomes one item with that protocol's image. The selection
            // is read back through SelectedKey and mapped to a ServerProtocol with
            // GetProtocolFromDescription.
            foreach (string description in ProtocolHelper.GetDescriptions())
            {
                this.comboBoxProtocol.Items.Add(new ImageListItem { Text = description, Image = ImageManager.GetImage(ProtocolHelper.GetProtocolFromDescription(description)) });
            }

            if (ServerItem != null)
            {
                // This runs before the change handler below is attached, so preselecting the
                // stored protocol does not trigger SelectProtocol or ReloadData.
                this.comboBoxProtocol.SelectedKey = ProtocolHelper.GetProtocolDescription(ServerItem.Protocol);
            }
            // A user change first rebuilds the fields for the new protocol. It then passes that
            // protocol to SiteManagerDialog.ReloadData.
            this.comboBoxProtocol.SelectedIndexChanged += delegate(object sender, EventArgs eventArgs)
            {
                this.SelectProtocol();
                SiteManagerDialog.ReloadData(ProtocolHelper.GetProtocolFromDescription(this.comboBoxProtocol.SelectedKey));
            };
            // Index -1 means no mode is selected and is ignored. Only FTP and WebDAV change the
            // port here, and only while the port has not been typed by the user.
            this.comboFTPEncrypt.SelectedIndexChanged += delegate(object sender, EventArgs eventArgs)
            {
                if (this.comboFTPEncrypt.SelectedIndex != -1)
                {
                    if (ProtocolHelper.GetProtocolFromDescription(this.comboBoxProtocol.SelectedKey) == ServerProtocol.FTP)
                    {
                        if (!_portChanged)
                        {
                            // Implicit FTPS uses 990; none and explicit FTPS both stay on 21.
                            this.textboxPort.Text = this.comboFTPEncrypt.SelectedIndex == (int)FTPEnryptMode.Implicit ? "990" : "21";
                        }
                    }
                    else if (ProtocolHelper.GetProtocolFromDescription(this.comboBoxProtocol.SelectedKey) == ServerProtocol.WebDAV)
                    {
                        if (!_portChanged)
                        {
                            // Index 1 is the HTTPS item, the second one SelectProtocol adds, so it
                            // gives 443. HTTP gives 80.
                            this.textboxPort.Text = this.comboFTPEncrypt.SelectedIndex == 1 ? "443" : "80";
                        }
                    }
                }
            };
            // A confirmed folder is stored in Rush.FormatDir form. Cancelling leaves the local
            // directory text unchanged.
            this.buttonBrowse.Click += delegate(object sender, EventArgs e)
            {
                SelectFolderDialog dialog = new SelectFolderDialog();
                if (dialog.ShowDialog(SiteManagerDialog.SiteManagerWindow) == DialogResult.Ok)
                {
                    this.textLocalDir.Text = Rush.FormatDir(dialog.Directory);
                }
            };

            //代理服务器
            comboxProxy.Items.Add(new ListItem { Text = FTPRushCore.Settings.Options.Lang[L.NONE]});
            comboxProxy.Items.Add(new ListItem { Text = FTPRushCore.Settings.Options.Lang[L.USE_DEFAULT_PROXY]});
            // Index 0 (none) and index 1 (use default proxy) are added first, so ProxyServers[n]
            // ends up at index n + 2. ProxyServerIndex stores this combined index.
            foreach (FTPRushCore.Models.Proxy proxy in FTPRushCore.Settings.Options.Setting.ProxyServers)
			{
			    comboxProxy.Items.Add(new ListItem { Text = proxy.Name});
            }

            //初始化布局
            Layout.AddRow(new Control[] { labelProtocol, comboBoxProtocol });
            // empty_label fills the label column, so the checkbox lines up with the input fields
            // below it.
            Layout.AddRow(new Control[] { empty_label, checkBoxRemeberToken });
            Layout.AddRow(new Control[] { labelHost, textboxHost });
            Layout.AddRow(new Control[] { labelPort, textboxPort });
            Layout.AddRow(new Control[] { labelFTPEncrypt, comboFTPEncrypt });
            Layout.AddRow(new Control[] { labelUser, textboxUserName });
            Layout.AddRow(new Control[] { labelPass, textboxPassword });
            var rightHandLayout = new DynamicLayout { DefaultSpacing = new Size(-1, 0) };
            rightHandLayout.BeginHorizontal();
            // The text box is added with scaling on and the browse button with scaling off, so
            // extra width goes to the text box.
            rightHandLayout.Add(this.textLocalDir, true);
            rightHandLayout.Add(this.buttonBrowse, false);
            rightHandLayout.EndHorizontal();
            Layout.AddRow(new Control[] { labelLocalDir, rightHandLayout });
            Layout.AddRow(new Control[] { labelRemoteDir, this.textRemoteDir });
            Layout.AddRow(new Control[] { labelProxy, this.comboxProxy });
            Layout.AddRow(new Control[] { labelNotes, this.textNotes });

            if (ServerItem != null)
            {
                // The valid range is 0 to 1 + the number of proxy servers. For example, a stored 5
                // with two proxies (four items) is reset to 0 on the Server itself before it is
                // selected.
                if (ServerItem.ProxyServerIndex >= this.comboxProxy.Items.Count || ServerItem.ProxyServerIndex < 0)
                {
                    ServerItem.ProxyServerIndex = 0;//默认直接连接
                }
                textboxHost.Text = ServerItem.Host;
                textboxPort.Text = ServerItem.Port.ToString();
                textboxUserName.Text = ServerItem.Username;
                textboxPassword.Text = ServerItem.Password;
                textNotes.Text = ServerItem.Notes;
                textLocalDir.Text = ServerItem.DefaultLocalPath;
                textRemoteDir.Text = ServerItem.DefaultRemotePath;
                comboxProxy.SelectedIndex = ServerItem.ProxyServerIndex;
                checkBoxRemeberToken.Checked = ServerItem.SaveToken;
                // Runs while _portChanged is still true, so it sets up the mode list and field
                // visibility but keeps the loaded port. Clearing the flag afterwards lets later
                // protocol or mode changes fill in defaults.
                this.SelectProtocol();
                _portChanged = false;
            }
        }

        public override void Save()
        {
            // With no Server there is nothing to write back to.
            if (ServerItem != null)
            {
                ServerItem.Host = this.textboxHost.Text;
                // TryParse sets p to 0 when parsing fails, so text like "abc" saves port 0. Check
                // rejects this while the port box is visible.
                int.TryParse(this.textboxPort.Text, out int p);
                ServerItem.Port = p;
                ServerItem.Username = this.textboxUserName.Text;
                ServerItem.Password = this.textboxPassword.Text;
                ServerItem.Notes = this.textNotes.Text;
                ServerItem.DefaultLocalPath = this.textLocalDir.Text;
                ServerItem.DefaultRemotePath = this.textRemoteDir.Text;
                ServerItem.ProxyServerIndex = this.comboxProxy.SelectedIndex;
                ServerItem.SaveToken = this.checkBoxRemeberToken.Checked.Value;
                // The mode combo's index means different things per protocol. For FTP it is cast
                // to FTPEnryptMode, following the order none, implicit, explicit used in
                // SelectProtocol. For WebDAV and OwnCloud, any index other than 0 (HTTP) enables
                // HTTPS. Other protocols leave both settings unchanged.
                ServerItem.Protocol = ProtocolHelper.GetProtocolFromDescription(this.comboBoxProtocol.SelectedKey);
                if (ServerItem.Protocol == ServerProtocol.FTP)
                {
                    ServerItem.FTPEnryptMode = (FTPEnryptMode) this.comboFTPEncrypt.SelectedIndex;
                }
                else if (ServerItem.Protocol == ServerProtocol.WebDAV || ServerItem.Protocol == ServerProtocol.OwnCloud)
                {
                    ServerItem.UseHTTPS = this.comboFTPEncrypt.SelectedIndex != 0;
                }
            }
        }

        /// <summary>
        /// Does nothing without a Server or a selected protocol. First it sets up the mode row:
        /// three FTPS items for FTP, HTTP/HTTPS for WebDAV and OwnCloud, and hidden for everything
        /// else, with SFTP defaulting to port 22. Then it sets which host, port, credential and
        /// token fields are shown.
        /// </summary>
        private void SelectProtocol()
        {
            var key = this.comboBoxProtocol.SelectedKey;
            if (ServerItem == null || key == null)
            {
                return;
            }
            var protocol = ProtocolHelper.GetProtocolFromDescription(key);
            if (protocol == ServerProtocol.FTP)
            {
                this.labelFTPEncrypt.Visible = true;
                this.comboFTPEncrypt.Visible = true;
                // The items are rebuilt on every call, and the selection is restored from the
                // stored Server value rather than the previous combo choice. For example,
                // switching FTP to SFTP and back to FTP shows the saved mode again.
                this.comboFTPEncrypt.Items.Clear();
                this.comboFTPEncrypt.Items.Add(new ListItem { Text = FTPRushCore.Settings.Options.Lang[L.FTP_NO_ENCRYPTION] });
                this.comboFTPEncrypt.Items.Add(new ListItem { Text = FTPRushCore.Settings.Options.Lang[L.FTP_IMPLICIT_FTPS] });
                this.comboFTPEncrypt.Items.Add(new ListItem { Text = FTPRushCore.Settings.Options.Lang[L.FTP_EXPLICIT_FTPS] });
                // The enum value is used directly as the item index, so the three items above must
                // stay in enum order.
                this.comboFTPEncrypt.SelectedIndex = (int)ServerItem.FTPEnryptMode;
                if (!_portChanged)
                {
                    // The default port comes from the stored mode: 990 for implicit FTPS,
                    // otherwise 21.
                    this.textboxPort.Text = ServerItem.FTPEnryptMode == FTPEnryptMode.Implicit ? "990" : "21";
                }
            }
            else if (protocol == ServerProtocol.WebDAV || protocol == ServerProtocol.OwnCloud)
            {
                this.labelFTPEncrypt.Visible = true;
                this.comboFTPEncrypt.Visible = true;

                this.comboFTPEncrypt.Items.Clear();
                this.comboFTPEncrypt.Items.Add(new ListItem { Text = "HTTP" });
                this.comboFTPEncrypt.Items.Add(new ListItem { Text = "HTTPS" });
                this.comboFTPEncrypt.SelectedIndex = ServerItem.UseHTTPS ? 1 : 0;
                if (!_portChanged)
                {
                    this.textboxPort.Text = ServerItem.UseHTTPS ? "443" : "80";
                }
            }
            else
            {
                this.labelFTPEncrypt.Visible = false;
                this.comboFTPEncrypt.Visible = false;
                if (protocol == ServerProtocol.SFTP)
                {
                    if (!this._portChanged)
                    {
                        this.textboxPort.Text = "22";
                    }
                }
            }

            // This check is separate from the mode row above. It decides which host, port and
            // credential fields appear, and their labels.
            if (protocol == ServerProtocol.AmazonS3)
            {
                this.labelHost.Visible = false;
                this.textboxHost.Visible = false;
                this.labelPort.Visible = false;
                this.textboxPort.Visible = false;
                this.labelUser.Visible = true;
                this.labelPass.Visible = true;
                this.textboxUserName.Visible = true;
                this.textboxPassword.Visible = true;
                // Amazon S3 keeps the two credential fields but relabels them as access key ID and
                // secret key. It has no host, port or token option.
                this.checkBoxRemeberToken.Visible = false;
                this.labelUser.Text = FTPRushCore.Settings.Options.Lang[L.ACCESS_KEY_ID] + ":";
                this.labelPass.Text = FTPRushCore.Settings.Options.Lang[L.SECRET_KEY] + ":";
            }
            else
            {
                // These four storage services hide host, port and credentials, and show the
                // remember-token checkbox instead. The checkbox is visible for no other protocol.
                if (protocol == ServerProtocol.GoogleDrive || protocol == ServerProtocol.Dropbox || protocol == ServerProtocol.OneDrive || protocol == ServerProtocol.Box)
                {
                    this.labelHost.Visible = false;
                    this.textboxHost.Visible = false;
                    this.labelPort.Visible = false;
                    this.textboxPort.Visible = false;
                    this.labelUser.Visible = false;
                    this.labelPass.Visible = false;
                    this.textboxUserName.Visible = false;
                    this.textboxPassword.Visible = false;
                    this.checkBoxRemeberToken.Visible = true;
                }
                else
                {
                    this.labelHost.Visible = true;
                    this.textboxHost.Visible = true;
                    this.labelPort.Visible = true;
                    this.textboxPort.Visible = true;
                    this.labelUser.Visible = true;
                    this.labelPass.Visible = true;
                    this.textboxUserName.Visible = true;
                    this.textboxPassword.Visible = true;
                    this.checkBoxRemeberToken.Visible = false;
                    // The labels are reset here because an earlier S3 selection may have replaced
                    // them.
                    this.labelUser.Text = FTPRushCore.Settings.Options.Lang[L.USER] + ":";
                    this.labelPass.Text = FTPRushCore.Settings.Options.Lang[L.PASSWORD] + ":";
                }
            }
        }

        /// <summary>
        /// The first check that fails shows its message, focuses its field and returns false. The
        /// port is checked only while it is visible, so S3 and the storage services pass with any
        /// port text. For example, "70000" parses but is above 0xffff (65535), so it fails.
        /// </summary>
        public bool Check()
        {
            bool isNumber = int.TryParse(this.textboxPort.Text, out int port);
            if (this.textboxPort.Visible && (!isNumber || port < 1 || port > 0xffff))
            {
                MessageBox.Show(SiteManagerDialog.SiteManagerWindow, FTPRushCore.Settings.Options.Lang[L.PORT] + " :1-65535", FTPRushCore.Settings.Options.Lang[L.MESSAGE_ERROR]);
                this.textboxPort.Focus();
                return false;
            }
            // Only an exactly empty host is rejected. A host made only of spaces passes.
            if (this.textboxHost.Visible && this.textboxHost.Text == string.Empty)
            {
                MessageBox.Show(SiteManagerDialog.SiteManagerWindow, FTPRushCore.Settings.Options.Lang[L.MESSAGE_FTPADDRESS_ERROR]);
                this.textboxHost.Focus();
                return false;
            }
            return true;
        }
    }
}
