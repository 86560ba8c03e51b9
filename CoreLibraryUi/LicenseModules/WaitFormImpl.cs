/*
 * Keeps at most one modeless "Please wait" window open; UnblockingWait returns at once and Close
 * removes the window.
 */
using System.Drawing;
using System.Windows.Forms;
using CoreLibrary.LicenseModules;

namespace CoreLibraryUi.LicenseModules
{
    /// <summary>
    /// A small window that shows a message while the caller goes on working.
    /// </summary>
    public class WaitFormImpl : IWaitForm
    {
        private Form _form;

        public void UnblockingWait(string message)
        {
            // Closing any earlier window first means only one is ever open.
            Close();
            _form = new Form
            {
                Text = "Please wait",
                Size = new Size(320, 120),
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                ControlBox = false
            };
            _form.Controls.Add(new Label { Text = message, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            _form.Show();
            // DoEvents lets the new window paint before the caller's own work takes over the
            // thread.
            Application.DoEvents();
        }

        public void Close()
        {
            if (_form == null) return;
            _form.Close();
            _form = null;
            // Lets the screen repaint so the closed window goes away promptly.
            Application.DoEvents();
        }
    }
}
