/*
 * Shows a small dialog for picking the expiry period in days. Pressing OK, or Enter through
 * AcceptButton, stores the number in the ExpiryPeriod setting, saves the settings and closes the
 * dialog.
 */
using System.Windows.Forms;

namespace PasswordExpiryNotifier
{
    public class ChangeExpiryPeriod : Form
    {
        public ChangeExpiryPeriod()
        {
            Text = "Password Expiry Notifier";
            ClientSize = new System.Drawing.Size(240, 70);
            // The box opens on the saved period. Minimum 1 keeps the period positive, and Maximum
            // int.MaxValue lets the int cast on OK succeed.
            var Days = new NumericUpDown { Left = 150, Top = 10, Width = 80, Minimum = 1, Maximum = int.MaxValue, Value = Properties.Settings.Default.ExpiryPeriod };
            var OK = new Button { Text = "OK", Left = 155, Top = 40 };
            OK.Click += (sender, e) =>
            {
                Properties.Settings.Default.ExpiryPeriod = (int)Days.Value;
                Properties.Settings.Default.Save();
                Close();
            };
            AcceptButton = OK;
            Controls.AddRange(new Control[] { new Label { Text = "Expiry period (days):", Left = 10, Top = 13, Width = 135 }, Days, OK });
        }
    }
}
