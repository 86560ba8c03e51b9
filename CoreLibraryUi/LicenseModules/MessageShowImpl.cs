/*
 * Shows the title and text in a standard message box, passing them to MessageBox.Show with the
 * text first.
 */
using System.Windows.Forms;
using CoreLibrary.LicenseModules;

namespace CoreLibraryUi.LicenseModules
{
    public class MessageShowImpl : IMessageShow
    {
        public void ShowMessage(string title, string text)
        {
            MessageBox.Show(text, title);
        }
    }
}
