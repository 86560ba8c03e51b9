// Stand-in for MahApps.Metro (not served by NuGet here): the window base class and the message dialog
// that the Configurer calls. The window is a plain WPF window; the dialog is a plain message box.
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task ShowMessageAsync(this MetroWindow window, string title, string message)
        {
            MessageBox.Show(window, message, title);
            return Task.FromResult(0);
        }
    }
}
