using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace BrineLia.WinClient.WinCore
{
    /// <summary>
    /// The hidden main window: it owns the tray icon, shows its balloons and exits the client.
    /// TrayNotify may come from any thread, also before the message loop runs.
    /// </summary>
    public class DranoTiaWinForm : Form, IDranoTiaWinForm
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(DranoTiaWinForm));
        private readonly NotifyIcon _notifyIcon;

        public DranoTiaWinForm(string assemblyVersion)
        {
            ShowInTaskbar = false;
            Text = "DranoTia WinClient " + assemblyVersion;

            var menu = new ContextMenuStrip();
            menu.Items.Add(Text).Enabled = false;
            menu.Items.Add("Exit", null, (sender, args) => ExitApplication());

            _notifyIcon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = Text,
                ContextMenuStrip = menu,
                Visible = true
            };

            // The handle must exist before the first BeginInvoke from another thread.
            CreateHandle();
        }

        /// <summary>
        /// iconNum 3 shows the server as connected, any other value as not connected.
        /// </summary>
        public void TrayNotify(int timeout, int iconNum, string tipTitle = "", string tipText = "")
        {
            _logger.InfoFormat("Tray: {0} {1}", tipTitle, tipText);
            // After Exit the window is gone; a late notice has nowhere to go.
            if (!IsHandleCreated)
            {
                return;
            }
            BeginInvoke((Action)(() =>
            {
                _notifyIcon.Icon = iconNum == 3 ? SystemIcons.Information : SystemIcons.Application;
                if (!string.IsNullOrEmpty(tipText))
                {
                    _notifyIcon.ShowBalloonTip(timeout, tipTitle ?? "", tipText, ToolTipIcon.None);
                }
            }));
        }

        public void ExitApplication()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            Application.Exit();
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }
    }
}
