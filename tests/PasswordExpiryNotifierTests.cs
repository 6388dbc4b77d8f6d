/*
 * Runs the notifier end to end. The static constructor starts Program.Main on its own STA thread
 * and waits for the tray's first status. The tests then drive the menu, Password.Check, the resume
 * handler and the settings dialog. ExpireIn derives the period from the account's last password
 * change, so the expected texts count days rather than fix dates. The tests that check status text
 * put their own NotifyIcon into Program.MainNotifyIcon, so they need not rely on the shared tray.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PasswordExpiryNotifier;
using PasswordExpiryNotifier.Properties;
using Xunit;

// One class, so one collection: the tests share Program's tray icon and the settings.
public class PasswordExpiryNotifierTests
{
    static readonly Thread Main;
    static Control Ui;
    static NotifyIcon Tray;

    // Program.Main starts first, on an STA thread: Mono's WinForms sends Exit's quit to the first thread
    // that uses it. That thread touches no static of this class while this constructor runs.
    static PasswordExpiryNotifierTests()
    {
        // This is set before Main starts, so that the first check reports the 10 days the
        // spin-wait below looks for.
        ExpireIn(10);
        Control Window = null;
        Main = new Thread(() =>
        {
            Window = new Control();
            // Reading Handle makes this thread the WinForms UI thread and gives Ui a handle, so
            // the tests can Invoke onto it.
            var Handle = Window.Handle;
            typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        });
        Main.SetApartmentState(ApartmentState.STA);
        Main.Start();
        // This waits up to 10 s. If the text never shows, Tray takes whatever MainNotifyIcon holds
        // then.
        SpinWait.SpinUntil(() => Program.MainNotifyIcon?.Text == "Your password expires in 10 days", 10000);
        Tray = Program.MainNotifyIcon;
        Ui = Window;
    }

    // Sets ExpiryPeriod so that the password expires between days and days + 1 from now.
    static void ExpireIn(int days)
    {
        // Example: the password was set 30.4 days ago and days is 10. (int)30.4 gives 30, so the
        // period is 41 and the password expires 10.6 days from now. With days -3 the period is 28,
        // giving -2.4 days, which reads as expired 2 days ago.
        Settings.Default.ExpiryPeriod = (int)(DateTime.Now - UserPrincipal.Current.LastPasswordSet.Value).TotalDays + days + 1;
    }

    static Color Pixel(Icon icon)
    {
        // Icons count as equal when this one pixel has the same colour.
        return icon.ToBitmap().GetPixel(8, 8);
    }

    [Fact]
    public void StartShowsTheFirstCheckAndTheMenu()
    {
        Assert.Equal("Your password expires in 10 days", Tray.Text);
        var Items = Tray.ContextMenu.MenuItems.Cast<MenuItem>().ToArray();
        Assert.Equal(new[] { "Settings...", "Check", "Exit" }, Items.Select(item => item.Text));

        // The dialog belongs to the UI thread, so it is opened and closed through Invoke.
        Ui.Invoke((Action)Items[0].PerformClick);
        Ui.Invoke((Action)Application.OpenForms.OfType<ChangeExpiryPeriod>().Single().Close);

        // This puts back the shared tray in case another test replaced it, so that Check updates
        // Tray.
        Program.MainNotifyIcon = Tray;
        ExpireIn(-3);
        Items[1].PerformClick();
        Assert.Equal("Your password expired 2 days ago", Tray.Text);

        Ui.Invoke((Action)Items[2].PerformClick);
        // Join checks that Exit made Program.Main return within 5 s.
        Assert.True(Main.Join(5000));
    }

    [Fact]
    public void CheckShowsTheBandOfTheExpiry()
    {
        var Notify = Program.MainNotifyIcon = new NotifyIcon();

        // 3,000,000 days puts the expiry past DateTime.MaxValue, so the date arithmetic throws.
        // The test then expects the error text and the plain key icon.
        Settings.Default.ExpiryPeriod = 3000000;
        Password.Check();
        Assert.Equal(Pixel(Resources.key), Pixel(Notify.Icon));
        Assert.StartsWith("Error (The added or subtracted value", Notify.Text);

        ExpireIn(10);
        Password.Check();
        Assert.Equal(Pixel(Resources.key_green), Pixel(Notify.Icon));
        Assert.Equal("Your password expires in 10 days", Notify.Text);
        Assert.Equal("", Notify.BalloonTipTitle);

        ExpireIn(2);
        Password.Check();
        Assert.Equal(Pixel(Resources.key_yellow), Pixel(Notify.Icon));
        Assert.Equal("Your password expires in 2 days", Notify.Text);
        Assert.Equal("Password Expiry", Notify.BalloonTipTitle);
        Assert.Equal(Notify.Text, Notify.BalloonTipText);

        ExpireIn(-3);
        Password.Check();
        Assert.Equal(Pixel(Resources.key_red), Pixel(Notify.Icon));
        Assert.Equal("Your password expired 2 days ago", Notify.Text);
    }

    [Fact]
    public void ResumeChecksAgainAfterItsWait()
    {
        var Notify = Program.MainNotifyIcon = new NotifyIcon { Text = "Password Expiry Notifier" };
        ExpireIn(10);
        typeof(Program).GetMethod("SystemEvents_PowerModeChanged", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null, new PowerModeChangedEventArgs(PowerModes.Resume) });
        // The test expects no check during the first 15 s after resume, then one within 5 s more.
        Thread.Sleep(15000);
        Assert.Equal("Password Expiry Notifier", Notify.Text);
        Assert.True(SpinWait.SpinUntil(() => Notify.Text == "Your password expires in 10 days", 5000));
    }

    [Fact]
    public void SettingsSavesTheNewPeriod()
    {
        var Dialog = new ChangeExpiryPeriod();
        Dialog.Show();
        var Days = Dialog.Controls.OfType<NumericUpDown>().Single();
        // The new value always differs from the old one and stays within 1..365: 90 becomes 91 and
        // 365 becomes 1.
        var Period = (int)Days.Value % 365 + 1;
        Days.Value = Period;
        ((Button)Dialog.AcceptButton).PerformClick();
        // Reload rereads the stored settings, which shows that Save persisted the value.
        Settings.Default.Reload();
        Assert.Equal(Period, Settings.Default.ExpiryPeriod);
        Assert.True(Dialog.IsDisposed);
    }
}
