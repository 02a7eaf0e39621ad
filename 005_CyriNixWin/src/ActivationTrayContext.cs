/*
 * Keeps the process alive with a tray icon while the app is unlicensed. It shows the activation
 * form at start, on a left click and from the menu, and checks the license every two seconds. Once
 * the license evaluates as licensed, from the poll or when the form closes with OK, it sets
 * Activated and ends the message loop that Main is waiting on. Quitting ends the loop with
 * Activated still false.
 */
using System.Drawing;
using System.Windows.Forms;
using CyriNix.Core.Licensing;
using CyriNix.Win.Views;

namespace CyriNix.Win
{
    /// <summary>A tray icon that offers activation until the user activates or quits.</summary>
    internal sealed class ActivationTrayContext : ApplicationContext
    {
        private readonly string _dataDirectory;
        private readonly NotifyIcon _trayIcon;
        private readonly System.Windows.Forms.Timer _poll;
        private ActivationForm? _form;
        /// <summary>
        /// Set once teardown starts, so later ticks, form-closed events and repeated ExitThread
        /// calls do nothing.
        /// </summary>
        private bool _exiting;

        public bool Activated { get; private set; }

        public ActivationTrayContext(string dataDirectory)
        {
            _dataDirectory = dataDirectory;
            var menu = new ContextMenuStrip();
            menu.Items.Add("Activate CyriNix…", null, (_, _) => ShowForm());
            menu.Items.Add("Buy CyriNix — $4.99", null, (_, _) => ActivationForm.OpenUrl("https://vendor.example/cyrinix/buy"));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Quit CyriNix", null, (_, _) => ExitThread());

            _trayIcon = new NotifyIcon
            {
                Icon = TrayAppContext.BuildTrayIcon(),
                Text = "CyriNix — activation needed",
                ContextMenuStrip = menu,
                Visible = true
            };
            _trayIcon.MouseClick += (_, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    ShowForm();
                }
            };

            _poll = new System.Windows.Forms.Timer { Interval = 2000 };
            _poll.Tick += (_, _) => CheckLicensed();
            _poll.Start();
            ShowForm();
        }

        private void ShowForm()
        {
            // Brings the open form forward instead of opening a second one.
            if (_form is { IsDisposed: false })
            {
                _form.Activate();
                return;
            }

            _form = new ActivationForm(_dataDirectory);
            _form.FormClosed += OnFormClosed;
            _form.Show();
            _form.Activate();
        }

        private void CheckLicensed()
        {
            if (_exiting)
            {
                return;
            }

            if (!CyriNixLicensing.Evaluate(_dataDirectory).IsLicensed)
            {
                return;
            }

            Activated = true;
            ExitThread(); // Program.Main moves on to launching the real app
        }

        protected override void ExitThreadCore()
        {
            if (_exiting)
            {
                return;
            }

            _exiting = true;
            _poll.Stop();
            _poll.Dispose();
            // Closing the form here raises FormClosed, which returns early because _exiting is
            // already set.
            if (_form is { IsDisposed: false })
            {
                _form.Close();
            }

            _trayIcon.Visible = false;
            _trayIcon.Dispose();
            base.ExitThreadCore();
        }

        private void OnFormClosed(object? sender, FormClosedEventArgs e)
        {
            if (_exiting)
            {
                return;
            }

            // Closing without OK leaves the tray running, and the poll still catches a later
            // activation.
            if (_form?.DialogResult == DialogResult.OK)
            {
                CheckLicensed();
            }
        }
    }
}
