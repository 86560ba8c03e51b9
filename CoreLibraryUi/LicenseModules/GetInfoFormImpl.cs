/*
 * Shows a modal account-code dialog built in code and hands back the trimmed text the user typed.
 */
using System.Drawing;
using System.Windows.Forms;
using CoreLibrary.LicenseModules;

namespace CoreLibraryUi.LicenseModules
{
    /// <summary>
    /// Asks for the account code; false on Cancel or an empty code.
    /// </summary>
    public class GetInfoFormImpl : IGetInfoForm
    {
        public bool GetInfo(out string info)
        {
            var textBox = new TextBox { Location = new Point(12, 36), Width = 290 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(146, 70) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(227, 70) };
            // AcceptButton and CancelButton make Enter press OK and Escape press Cancel.
            using (var form = new Form { Text = "Account code", ClientSize = new Size(314, 106), StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog, AcceptButton = ok, CancelButton = cancel })
            {
                form.Controls.AddRange(new Control[] { new Label { Text = "Please enter your account code:", Location = new Point(12, 12), AutoSize = true }, textBox, ok, cancel });
                var result = form.ShowDialog();
                // info is always assigned, as an out parameter must be, even when the method
                // returns false.
                info = textBox.Text.Trim();
                // A code made only of spaces trims to "" and counts as no answer.
                return result == DialogResult.OK && info != "";
            }
        }
    }
}
