/*
 * Shows the current user's password expiry as a tray icon and tooltip, taking the last
 * password-set time plus the configured number of days. Main builds the shared NotifyIcon before
 * anything calls Check, because Check writes straight to it. The first check and each check after
 * resume run from background tasks but are sent onto the UI thread through the stored
 * synchronization context.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using System.DirectoryServices.AccountManagement;
using System.Threading.Tasks;

namespace PasswordExpiryNotifier
{
    public static class Password
    {
        public static DateTime PasswordExpires { get; set; }

        public static void Check()
        {
            try
            {
                using (var Principal = UserPrincipal.Current)
                {
                    // If LastPasswordSet is null, Value throws, and the catch below shows that
                    // error in the tray. Example: a password set ten days ago with a 30-day period
                    // expires twenty days from now.
                    PasswordExpires = Principal.LastPasswordSet.Value.AddDays(Properties.Settings.Default.ExpiryPeriod);
                }

                var PasswordExpiresDuration = PasswordExpires - DateTime.Now;
                // TimeSpan.Days truncates toward zero, so half a day overdue gives 0 and still
                // takes the yellow branch. With 5.9 days left, Days is 5, which is also yellow.
                if (PasswordExpiresDuration.Days < 0)
                {
                    Program.MainNotifyIcon.Icon = Properties.Resources.key_red;
                    // Ceiling of -2.3 total days is -2, so the tooltip reads 2 days.
                    Program.MainNotifyIcon.Text = string.Format("Your password expired {0} days ago", Math.Abs(Math.Ceiling(PasswordExpiresDuration.TotalDays)));
                }
                else if (PasswordExpiresDuration.Days <= 5)
                {
                    Program.MainNotifyIcon.Icon = Properties.Resources.key_yellow;
                    Program.MainNotifyIcon.Text = string.Format("Your password expires in {0} days", PasswordExpiresDuration.Days);
                    Program.MainNotifyIcon.BalloonTipTitle = "Password Expiry";
                    Program.MainNotifyIcon.BalloonTipText = string.Format("Your password expires in {0} days", PasswordExpiresDuration.Days);
                    Program.MainNotifyIcon.ShowBalloonTip(2000);
                }
                else
                {
                    Program.MainNotifyIcon.Icon = Properties.Resources.key_green;
                    Program.MainNotifyIcon.Text = string.Format("Your password expires in {0} days", PasswordExpiresDuration.Days);
                }
            }
            catch (Exception ex)
            {
                Program.MainNotifyIcon.Icon = Properties.Resources.key;
                // Cutting the message at 55 characters keeps the tooltip at 63 characters: 7 for
                // "Error (" plus 55 plus 1 for ")".
                Program.MainNotifyIcon.Text = string.Format("Error ({0})", ex.Message.Length > 55 ? ex.Message.Substring(0, 55) : ex.Message);
            }
        }
    }

    static class Program
    {
        public static NotifyIcon MainNotifyIcon { get; set; }
        static SynchronizationContext MainThread;

        [STAThread]
        static void Main()
        {
            MainNotifyIcon = new NotifyIcon();
            MainNotifyIcon.Text = "Password Expiry Notifier";
            MainNotifyIcon.Visible = true;
            MainNotifyIcon.Icon = Properties.Resources.key;
            // Exit disposes the icon before leaving the message loop.
            MainNotifyIcon.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Settings...", (sender, e) => { new ChangeExpiryPeriod().Show(); }), new MenuItem("Check", (sender, e) => { Password.Check(); }), new MenuItem("Exit", (sender, e) => { MainNotifyIcon.Dispose(); Application.Exit(); }) });

            // Send blocks the task until Check has run on the UI thread.
            MainThread = new WindowsFormsSynchronizationContext();
            Task.Factory.StartNew(() => { MainThread.Send(state => Password.Check(), null); });

            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            Application.EnableVisualStyles();
            Application.Run();
        }

        static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                Task.Factory.StartNew(() =>
                {
                    // The task waits 16 seconds off the UI thread before rechecking.
                    Thread.Sleep(16000);
                    MainThread.Send(state => Password.Check(), null);
                });
            }
        }
    }
}
