/*
 * Hosts a telnet terminal control in a fixed-size window with a toolbar for connecting, terminal
 * settings, screen capture and session recording. Terminal settings are read from stored
 * properties when the form loads and written back when it closes, along with the login settings
 * loaded through LoginInfo. Connect starts an asynchronous connection with the toolbar disabled,
 * and client_ConnectCompleted or a Stop state change later restores the toolbar and swaps the
 * Connect and Disconnect buttons. The _connected flag is shared by these handlers, Disconnect and
 * the closing loop that waits on it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Threading;

using ComponentPro.Net.Terminal;
using ComponentPro.Net;
using ComponentPro.Licensing.Telnet;


namespace TelnetSamples
{
    /// <summary>
    /// Telnet sample main form.
    /// </summary>
    public class Main : System.Windows.Forms.Form
    {
        /// <summary>
        /// Loaded in OnLoad and saved in OnClosing; the Login dialog edits it, and Connect reads
        /// the server, port and proxy values from it.
        /// </summary>
        private LoginInfo _loginSettings;
        private System.ComponentModel.IContainer components;
        private ComponentPro.Net.Terminal.TelnetTerminalControl tc;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.ToolStripButton tsbLogin;
        private System.Windows.Forms.ToolStripButton tsbLogout;
        private System.Windows.Forms.ToolStripButton tsbSettings;
        private System.Windows.Forms.ToolStripButton tsbCapture;
        private System.Windows.Forms.ToolStripButton tsbStart;
        private System.Windows.Forms.ToolStripButton tsbStop;
        private System.Windows.Forms.SaveFileDialog saveScreenDialog;
        private System.Windows.Forms.SaveFileDialog saveAniDialog;
        private System.Windows.Forms.ToolStrip toolbar;
        private System.Windows.Forms.ToolStripButton tsbCancel;
        /// <summary>
        /// Set only when InitializeComponent throws a license exception; OnLoad then closes the
        /// form and OnClosing skips disconnecting and saving.
        /// </summary>
        private readonly bool _exception = false;
        /// <summary>
        /// True from a successful connect completion until Disconnect or a Stop state change clears
        /// it; OnClosing waits for it to become false.
        /// </summary>
        private bool _connected = false;

        public Main()
        {
            try
            {
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();
            }
            catch (UltimateLicenseException ex)
            {
                MessageBox.Show(ex.Message, "Error");
                _exception = true;
            }
            tc.ConnectCompleted += new AsyncCompletedEventHandler(client_ConnectCompleted);
        }

        private void tc_StateChanged(object sender, ShellSessionStateChangedEventArgs e)
        {
            // Only the Stop state is handled: a closing notice is written to the terminal screen
            // and the toolbar returns to its disconnected layout.
            if (e.State == ShellSessionState.Stop)
            {
                tc.Screen.WriteLine();
                tc.Screen.Write("Session has been closed.");
                // Restores the enabled states that Connect saved when it disabled the toolbar.
                EnableDialog(true);
                EnableLogin(false);
                SetStatus("Not Connected");
                _connected = false;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A license failure in the constructor ends the form here, before any settings are
            // loaded.
            if (_exception)
            {
                Close();
                return;
            }
            _loginSettings = LoginInfo.LoadConfig();
            LoadConfig();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_exception)
            {
                // The Connect button is hidden only while connected, so a live session is closed
                // before saving.
                if (!tsbLogin.Visible)
                {
                    Disconnect();
                    // Processes window messages every 50 ms until _connected is false; Disconnect
                    // clears it before returning, so this normally ends at once.
                    while (_connected)
                    {
                        Thread.Sleep(50);
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                _loginSettings.SaveConfig();
                SaveConfig();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Each key must match the one LoadConfig reads; enums are stored as integers and the
        /// encoding by its BodyName.
        /// </summary>
        public void SaveConfig()
        {
            // Save UI settings.
            Util.SaveProperty("Timeout", tc.Timeout);
            Util.SaveProperty("TerminalName", tc.TerminalName);
            Util.SaveProperty("NewLineType", (int)tc.NewLineType);
            Util.SaveProperty("CursorKeys", (int)tc.CursorKeys);
            Util.SaveProperty("KeysMode", (int)tc.KeysMode);
            Util.SaveProperty("HEKeysMode", (int)tc.HomeAndEndKeys);
            Util.SaveProperty("BackspaceKey", (int)tc.BackspaceKey);
            Util.SaveProperty("Encoding", tc.Encoding.BodyName);
            Util.SaveProperty("CharWrapMode", tc.AutoWrap);
            Util.SaveProperty("LocalEcho", tc.LocalEcho);
            Util.SaveProperty("CursorColor", tc.NormalCursorColorIndex);
            Util.SaveProperty("BackColor", tc.BackColorIndex);
            Util.SaveProperty("ForeColor", tc.ForeColorIndex);
            Util.SaveProperty("Cursor", (int)tc.CursorStyles);
            Util.SaveProperty("AllowCopying", tc.AllowCopyingToClipboard);
            Util.SaveProperty("AllowPasting", tc.AllowPastingFromClipboard);
        }

        /// <summary>
        /// Each call falls back to the given default when no value is stored, e.g. Timeout becomes
        /// 30000 and the encoding iso-8859-1.
        /// </summary>
        public void LoadConfig()
        {
            // Load UI settings.
            tc.Timeout = Util.GetIntProperty("Timeout", 30000);
            // This overrides the TerminalName set in InitializeComponent, so the stored value or
            // "tterm" wins.
            tc.TerminalName = (string)Util.GetProperty("TerminalName", "tterm");
            tc.NewLineType = (TerminalNewLineType)Util.GetIntProperty("NewLineType", 1);
            tc.CursorKeys = (TerminalCursorKeys)Util.GetIntProperty("CursorKeys", 1);
            tc.KeysMode = (TerminalKeysMode)Util.GetIntProperty("KeysMode", 4);
            tc.HomeAndEndKeys = (TerminalHomeAndEndKeys)Util.GetIntProperty("HEKeysMode", 0);
            tc.BackspaceKey = (TerminalBackspaceKey)Util.GetIntProperty("BackspaceKey", 0);
            tc.Encoding = Encoding.GetEncoding((string)Util.GetProperty("Encoding", "iso-8859-1"));
            // Boolean settings come back as text and are true only when the text is exactly
            // "True"; any other value gives false.
            tc.AutoWrap = (string)Util.GetProperty("CharWrapMode", "True") == "True";
            tc.LocalEcho = (string)Util.GetProperty("LocalEcho", "False") == "True";
            tc.NormalCursorColorIndex = Util.GetIntProperty("CursorColor", 10);
            tc.BackColorIndex = Util.GetIntProperty("BackColor", 0);
            tc.ForeColorIndex = Util.GetIntProperty("ForeColor", 7);
            tc.CursorStyles = (TerminalCursorStyles)Util.GetIntProperty("Cursor", 0);
            tc.AllowCopyingToClipboard = (string)Util.GetProperty("AllowCopying", "True") == "True";
            tc.AllowPastingFromClipboard = (string)Util.GetProperty("AllowPasting", "True") == "True";
        }

        /// <summary>
        /// Disabling stores each button's Enabled state in its Tag and enabling copies it back, so
        /// enabling relies on an earlier disable call. Cancel is left out and hidden either way,
        /// and the form's close button follows the same flag.
        /// </summary>
        private void EnableDialog(bool enable)
        {
            foreach (ToolStripItem btn in toolbar.Items)
            {
                if (btn != tsbCancel)
                {
                    if (enable)
                    {
                        btn.Enabled = (bool)btn.Tag;
                    }
                    else
                    {
                        btn.Tag = btn.Enabled;
                        btn.Enabled = enable;
                    }
                }
            }
            tsbCancel.Visible = false;
            Util.EnableCloseButton(this, enable);
        }

        private void EnableLogin(bool enable)
        {
            // True gives the connected layout: Connect hidden, Disconnect shown, capture and
            // recording enabled.
            tsbLogin.Visible = !enable;
            tsbLogout.Visible = enable;
            tsbCapture.Enabled = enable;
            tsbStart.Enabled = enable;
        }

        private void SetStatus(string str)
        {
            toolStripStatusLabel.Text = str;
        }

        private void tsbLogin_Click(object sender, System.EventArgs e)
        {
            Login dlg = new Login(_loginSettings);
            // A cancelled Login dialog leaves the current connection state untouched.
            if (dlg.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            Connect();
        }

        private void tsbLogout_Click(object sender, System.EventArgs e)
        {
            Disconnect();
        }

        private void tsbSettings_Click(object sender, System.EventArgs e)
        {
            // The Config dialog receives the terminal control itself rather than a copy of its
            // settings.
            Config dlg = new Config(tc);
            dlg.ShowDialog();
        }

        private void tsbCapture_Click(object sender, System.EventArgs e)
        {
            if (saveScreenDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string dialogFilter = saveScreenDialog.Filter;
            string[] filters = dialogFilter.Split('|');
            // Filter alternates display text and patterns, and FilterIndex starts at 1, so
            // patterns sit at odd positions. With "Bitmap (*.bmp)|*.bmp|PNG (*.png)|*.png" and
            // FilterIndex 2, this picks filters[3], "*.png".
            string curFilter = filters[saveScreenDialog.FilterIndex * 2 - 1];
            string[] tokens = curFilter.Split(';');
            string fileExtension = tokens[0];
            ScreenshotFileFormat format;
            // Only the first pattern of the chosen filter decides the format; a pattern not
            // listed, such as "*.*", gives Unknown.
            switch (fileExtension.ToLower())
            {
                case "*.bmp":
                    format = ScreenshotFileFormat.BMP;
                    break;
                case "*.gif":
                    format = ScreenshotFileFormat.GIF;
                    break;
                case "*.html":
                case "*.htm":
                    format = ScreenshotFileFormat.HTML;
                    break;
                case "*.jpeg":
                case "*.jpg":
                    format = ScreenshotFileFormat.JPEG;
                    break;
                case "*.png":
                    format = ScreenshotFileFormat.PNG;
                    break;
                case "*.tiff":
                case "*.tif":
                    format = ScreenshotFileFormat.TIFF;
                    break;
                case "*.ansi":
                case "*.ans":
                    format = ScreenshotFileFormat.ANSI;
                    break;
                default:
                    format = ScreenshotFileFormat.Unknown;
                    break;
            }
            tc.Save(saveScreenDialog.FileName, format);
        }

        private void tsbStart_Click(object sender, System.EventArgs e)
        {
            if (saveAniDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            string recordFileName = saveAniDialog.FileName;
            try
            {
                // File.AppendText opens the file for appending, so recording into an existing file
                // keeps its content; the dialog does not ask before reusing a file.
                tc.StartRecording(File.AppendText(recordFileName));
            }
            catch(System.Exception ex)
            {
                // On failure the Start button stays visible and recording is not started.
                MessageBox.Show(string.Format("Exception occurred: {0}", ex));
                return;
            }
            tsbStart.Visible = false;
            tsbStop.Visible = true;
        }

        private void StopRecorder()
        {
            tc.StopRecording(true);
        }

        private void tsbStop_Click(object sender, System.EventArgs e)
        {
            StopRecorder();
            tsbStart.Visible = true;
            tsbStop.Visible = false;
        }

        private void tc_RemoteScreenResize(object sender, ScreenResizeRequestedEventArgs e)
        {
            // The window's client area is sized in pixels for the requested columns and rows
            // before the terminal grid itself is resized.
            ClientSize = tc.GetSize(e.Columns, e.Rows);
            tc.SetSize(e.Columns, e.Rows);
        }

        private void tsbCancel_Click(object sender, EventArgs e)
        {
            // Cancel is visible only while Connect is waiting, and disconnecting the terminal is
            // how the pending attempt is stopped.
            tc.Disconnect();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.tc = new ComponentPro.Net.Terminal.TelnetTerminalControl();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsbLogin = new System.Windows.Forms.ToolStripButton();
            this.tsbLogout = new System.Windows.Forms.ToolStripButton();
            this.tsbSettings = new System.Windows.Forms.ToolStripButton();
            this.tsbCapture = new System.Windows.Forms.ToolStripButton();
            this.tsbStart = new System.Windows.Forms.ToolStripButton();
            this.tsbStop = new System.Windows.Forms.ToolStripButton();
            this.saveScreenDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveAniDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolbar = new System.Windows.Forms.ToolStrip();
            this.tsbCancel = new System.Windows.Forms.ToolStripButton();
            this.statusStrip.SuspendLayout();
            this.toolbar.SuspendLayout();
            this.SuspendLayout();
            //
            // terminalControl
            //
            this.tc.BackColor = Color.Magenta;
            this.tc.Cursor = Cursors.IBeam;
            this.tc.CursorKeys = ComponentPro.Net.Terminal.TerminalCursorKeys.Normal;
            this.tc.CursorMouse = Cursors.Arrow;
            this.tc.CursorText = Cursors.IBeam;
            this.tc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tc.KeysMode = ComponentPro.Net.Terminal.TerminalKeysMode.Continual;
            this.tc.Location = new System.Drawing.Point(0, 39);
            this.tc.Name = "tc";
            this.tc.NewLineType = ComponentPro.Net.Terminal.TerminalNewLineType.CR;
            this.tc.Size = new System.Drawing.Size(736, 400);
            this.tc.TabIndex = 0;
            this.tc.TerminalName = "telnet";
            this.tc.ScreenResizeRequested += new ComponentPro.Net.Terminal.ScreenResizeRequestedEventHandler(this.tc_RemoteScreenResize);
            this.tc.StateChanged += new ComponentPro.Net.Terminal.ShellSessionStateChangedEventHandler(this.tc_StateChanged);
            //
            // statusStrip
            //
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 439);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(736, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 12;
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(79, 17);
            this.toolStripStatusLabel.Text = "Not Connected";
            //
            // tsbLogin
            //
            this.tsbLogin.Image = ((System.Drawing.Image)(resources.GetObject("tsbLogin.Image")));
            this.tsbLogin.Name = "tsbLogin";
            this.tsbLogin.Size = new System.Drawing.Size(83, 36);
            this.tsbLogin.Text = "Connect";
            this.tsbLogin.Click += new System.EventHandler(this.tsbLogin_Click);
            //
            // tsbLogout
            //
            this.tsbLogout.Image = ((System.Drawing.Image)(resources.GetObject("tsbLogout.Image")));
            this.tsbLogout.Name = "tsbLogout";
            this.tsbLogout.Size = new System.Drawing.Size(95, 36);
            this.tsbLogout.Text = "Disconnect";
            this.tsbLogout.Visible = false;
            this.tsbLogout.Click += new System.EventHandler(this.tsbLogout_Click);
            //
            // tsbSettings
            //
            this.tsbSettings.Image = ((System.Drawing.Image)(resources.GetObject("tsbSettings.Image")));
            this.tsbSettings.Name = "tsbSettings";
            this.tsbSettings.Size = new System.Drawing.Size(82, 36);
            this.tsbSettings.Text = "Settings";
            this.tsbSettings.Click += new System.EventHandler(this.tsbSettings_Click);
            //
            // tsbCapture
            //
            this.tsbCapture.Enabled = false;
            this.tsbCapture.Image = ((System.Drawing.Image)(resources.GetObject("tsbCapture.Image")));
            this.tsbCapture.Name = "tsbCapture";
            this.tsbCapture.Size = new System.Drawing.Size(118, 36);
            this.tsbCapture.Text = "Capture Screen";
            this.tsbCapture.Click += new System.EventHandler(this.tsbCapture_Click);
            //
            // tsbStart
            //
            this.tsbStart.Enabled = false;
            this.tsbStart.Image = ((System.Drawing.Image)(resources.GetObject("tsbStart.Image")));
            this.tsbStart.Name = "tsbStart";
            this.tsbStart.Size = new System.Drawing.Size(118, 36);
            this.tsbStart.Text = "Start Recording";
            this.tsbStart.Click += new System.EventHandler(this.tsbStart_Click);
            //
            // tsbStop
            //
            this.tsbStop.Image = ((System.Drawing.Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Size = new System.Drawing.Size(116, 36);
            this.tsbStop.Text = "Stop Recording";
            this.tsbStop.Visible = false;
            this.tsbStop.Click += new System.EventHandler(this.tsbStop_Click);
            //
            // saveScreenDialog
            //
            this.saveScreenDialog.Filter = resources.GetString("saveScreenDialog.Filter");
            this.saveScreenDialog.RestoreDirectory = true;
            //
            // saveAniDialog
            //
            this.saveAniDialog.DefaultExt = "ans";
            this.saveAniDialog.Filter = "Ansi file (*.ans;*.ansi)|*.ans;*.ansi|All files (*.*)|*.*";
            this.saveAniDialog.OverwritePrompt = false;
            //
            // toolbar
            //
            this.toolbar.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbLogin,
            this.tsbCancel,
            this.tsbLogout,
            this.tsbSettings,
            this.tsbStart,
            this.tsbStop,
            this.tsbCapture});
            this.toolbar.Location = new System.Drawing.Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.Size = new System.Drawing.Size(736, 39);
            this.toolbar.TabIndex = 13;
            //
            // tsbCancel
            //
            this.tsbCancel.Image = ((System.Drawing.Image)(resources.GetObject("tsbCancel.Image")));
            this.tsbCancel.Name = "tsbCancel";
            this.tsbCancel.Size = new System.Drawing.Size(75, 36);
            this.tsbCancel.Text = "Cancel";
            this.tsbCancel.Visible = false;
            this.tsbCancel.Click += new System.EventHandler(this.tsbCancel_Click);
            //
            // Main
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(736, 461);
            this.Controls.Add(this.tc);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.toolbar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.Text = "Telnet Client";
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Each call resets the terminal and assigns a new proxy, which gets settings only when
        /// both proxy server and port are given; otherwise the empty proxy is used.
        /// </summary>
        private void Connect()
        {
            tc.Reset();
            _connected = false;

            WebProxyEx proxy = new WebProxyEx();
            tc.Proxy = proxy;
            // A proxy needs a non-empty server name and a positive port; either one missing means
            // a direct connection.
            if (_loginSettings.ProxyServer.Length > 0 && _loginSettings.ProxyPort > 0)
            {
                proxy.Server = _loginSettings.ProxyServer;
                proxy.Port = _loginSettings.ProxyPort;
                proxy.UserName = _loginSettings.ProxyUser;
                proxy.Password = _loginSettings.ProxyPassword;
                proxy.Domain = _loginSettings.ProxyDomain;
                proxy.ProxyType = _loginSettings.ProxyType;
                proxy.AuthenticationMethod = _loginSettings.ProxyMethod;
            }
            // EnableDialog hides Cancel, so it must run before Cancel is shown again.
            EnableDialog(false);
            tsbCancel.Visible = true;
            SetStatus(string.Format("Connecting to {0}:{1}", _loginSettings.Server, _loginSettings.Port));
            // Returns at once; the result arrives in client_ConnectCompleted.
            tc.ConnectAsync(_loginSettings.Server, _loginSettings.Port, null);
        }

        private void client_ConnectCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On error the toolbar disabled by Connect is restored first, then Disconnect resets
            // the status, flag, recorder and buttons.
            if (e.Error != null)
            {
                Util.ShowError(e.Error);
                EnableDialog(true);
                Disconnect();
                return;
            }
            SetConnectedStatus();
        }

        /// <summary>
        /// Marks the session connected and switches the toolbar to the connected layout.
        /// </summary>
        private void SetConnectedStatus()
        {
            _connected = true;
            SetStatus("Ready");
            EnableDialog(true);
            EnableLogin(true);
        }

        /// <summary>
        /// Disconnects from the server.
        /// </summary>
        private void Disconnect()
        {
            // Also stops any recording and shows Connect again, whether or not a session was open.
            tc.Disconnect();
            SetStatus("Not Connected");
            _connected = false;
            StopRecorder();
            EnableLogin(false);
        }
    }
}
