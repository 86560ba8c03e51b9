/*
 * Copies settings between an ini section and a window's controls, using each control's Name as its
 * key; a TextBox named ServerUrl, for example, maps to the ServerUrl key.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CoreLibrary.Config;

namespace CoreLibraryUi.Config
{
    /// <summary>
    /// Fills and saves a window's named TextBox, PasswordBox and CheckBox controls under the ini keys of their names.
    /// </summary>
    public static class AutoConfig
    {
        public static void LoadElements(DependencyObject window, string section, IniRw2 ini)
        {
            foreach (var control in NamedControls(window))
            {
                var value = ini.Read(section, control.Name);
                // A key that is absent from the file leaves the control's current value as it is.
                if (value == null) continue;

                if (control is TextBox) ((TextBox)control).Text = value;
                else if (control is PasswordBox) ((PasswordBox)control).Password = value;
                else if (control is CheckBox) ((CheckBox)control).IsChecked = value == "True";
            }
        }

        /// <summary>
        /// Works on the list of controls it is given rather than walking a window. A CheckBox left
        /// in the unset (null) state is saved as "False".
        /// </summary>
        public static void SaveElements(string section, IniRw2 ini, IEnumerable<Control> controls)
        {
            foreach (var control in controls)
            {
                if (control is TextBox) ini.Write(section, control.Name, ((TextBox)control).Text);
                else if (control is PasswordBox) ini.Write(section, control.Name, ((PasswordBox)control).Password);
                else if (control is CheckBox) ini.Write(section, control.Name, (((CheckBox)control).IsChecked == true).ToString());
            }
        }

        private static IEnumerable<Control> NamedControls(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                var element = child as DependencyObject;
                if (element == null) continue;

                var control = element as Control;
                if (control != null && !string.IsNullOrEmpty(control.Name)) yield return control;

                // Recurses into every child, named or not, so named controls nested inside panels
                // are found too.
                foreach (var inner in NamedControls(element)) yield return inner;
            }
        }
    }
}
