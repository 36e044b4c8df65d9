using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;

namespace BrineLia.Common.SplashScreen
{
    /// <summary>
    /// A borderless top-most window listing the active messages, one line each. Callers run on
    /// workflow threads while the main thread waits, so the window lives on its own STA thread,
    /// started with the first message. The window hides when no message is left.
    /// </summary>
    public static class SplashScreen
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SplashScreen));
        private static readonly object Sync = new object();
        private static readonly List<SplashMessage> Messages = new List<SplashMessage>();
        private static Form _form;
        private static Label _label;

        /// <summary>
        /// A message with an Id already shown replaces the earlier one.
        /// </summary>
        public static void ShowMessage(SplashMessage message)
        {
            lock (Sync)
            {
                Messages.RemoveAll(m => m.Id == message.Id);
                Messages.Add(message);
                Refresh();
            }
            if (message.TimeSpan.HasValue)
                Task.Delay(message.TimeSpan.Value).ContinueWith(t => Remove(message));
        }

        public static void HideMessage(string id)
        {
            lock (Sync)
            {
                Messages.RemoveAll(m => m.Id == id);
                Refresh();
            }
        }

        /// <summary>
        /// Removes this very instance only, so a timer never hides a newer message with the same Id.
        /// </summary>
        private static void Remove(SplashMessage message)
        {
            lock (Sync)
            {
                if (Messages.Remove(message))
                    Refresh();
            }
        }

        private static void Refresh()
        {
            if (_form == null && Messages.Any())
                StartUiThread();
            if (_form == null)
                return;

            var text = string.Join(Environment.NewLine, Messages.Select(m => m.Text));
            var visible = Messages.Any();
            _form.BeginInvoke((MethodInvoker)(() =>
            {
                _label.Text = text;
                _form.Visible = visible;
            }));
        }

        private static void StartUiThread()
        {
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                try
                {
                    var label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
                    var form = new Form
                    {
                        FormBorderStyle = FormBorderStyle.None,
                        StartPosition = FormStartPosition.CenterScreen,
                        Size = new Size(450, 120),
                        TopMost = true,
                        ShowInTaskbar = false
                    };
                    form.Controls.Add(label);
                    // The handle must exist before other threads call BeginInvoke.
                    var handle = form.Handle;
                    _label = label;
                    _form = form;
                }
                catch (Exception exception)
                {
                    Log.Error("Splash screen cannot be created", exception);
                    return;
                }
                finally
                {
                    ready.Set();
                }
                Application.Run();
            }) { IsBackground = true, Name = "SplashScreen" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
        }
    }
}
