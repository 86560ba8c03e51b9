/*
 * Loads the importer, attachment and credential settings from an INI-backed config into this
 * window's controls, lets the user edit them, and writes them back. The constructor fetches the
 * INI object and account code, applies the workstation-style mode, fills the controls through
 * AutoConfig, then restores the MiscSaveType selection and wires its handler. SaveSettings is
 * shared by the Save, Exit and ORM test buttons, so each of those persists the current edits
 * first. The folder and file buttons go through dialogs that leave the target text box unchanged
 * on cancel. The two test buttons try a login and report the outcome in a Metro message dialog.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using CoreLibrary;
using CoreLibrary.Config;
using CoreLibrary.Orm;
using MahApps.Metro.Controls.Dialogs;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;

namespace Configurer
{
	public partial class ConfigWindow
	{
	    /// <summary>
	    /// Fetched once in the constructor and passed to both LoadElements and SaveElements, so
	    /// loading and saving use the same INI object.
	    /// </summary>
	    private readonly IniRw2 _ini;

	    /// <summary>
	    /// When true, Save closes the window instead of showing a confirmation, and the window is
	    /// kept off the taskbar.
	    /// </summary>
	    public bool WsMode { get; set; }
		
		/// <summary>
		/// The wsMode flag is stored before InitializeComponent. showCommonTab only preselects the
		/// Common tab.
		/// </summary>
		public ConfigWindow(bool wsMode = false, bool showCommonTab = false)
		{
		    WsMode = wsMode;
			InitializeComponent();
		    _ini = GlobalInst.Config.GetIni();

		    AccountTextBox.Text = GlobalInst.Config.GetAccountCode();

			if (wsMode)
            {
			    HandleWsMode();
			}

		    if (showCommonTab) CommonTab.IsSelected = true;

            // Fills the controls from the config section of the INI. It runs after the mode and
            // tab setup.
            CoreLibraryUi.Config.AutoConfig.LoadElements(this, GlobalInst.Config.Section, _ini);

		    int miscSaveType;
		    // A non-integer stored value leaves the combo box at its XAML default. A stored "3"
		    // selects the fourth item.
		    if (int.TryParse(GlobalInst.Config.ReadSetting("MiscSaveType", "0"), out miscSaveType))
		    {
		        MiscSaveType.SelectedIndex = miscSaveType;
		    }
		    // The handler is attached only after the saved index is set. The direct call with null
		    // arguments then applies the visibility and description once for the loaded value. The
		    // handler ignores sender and e, so the nulls are harmless.
		    MiscSaveType.SelectionChanged += MiscSaveTypeSelectionChanged;
		    MiscSaveTypeSelectionChanged(null, null);
		}

	    private void HandleWsMode()
	    {
	        ShowInTaskbar = false;
	        ExitButton.Content = "Close";
	    }

	    /// <summary>
	    /// An async void event handler. Settings are saved first, then the window either closes in
	    /// ws mode or stays open and shows a confirmation.
	    /// </summary>
	    private async void SaveButton_Click(object sender, RoutedEventArgs e)
	    {
	        SaveSettings();

	        if (WsMode)
	        {
	            Close();
	            return;
	        }

            await this.ShowMessageAsync("Information", "Settings were successfully saved");
	    }

	    /// <summary>
	    /// Exit also saves, so leaving through this button keeps the edits.
	    /// </summary>
	    private void ExitButton_Click(object sender, RoutedEventArgs e)
	    {
	        SaveSettings();
            Close();
	    }

	    private void SaveSettings()
        {
            GlobalInst.Config.SetAccountCode(AccountTextBox.Text);

            // Only the controls in this array are written by SaveElements. A new setting control
            // must be added here, or its value is not saved by this method. AccountTextBox and
            // MiscSaveType are saved separately.
            var controls = new Control[] {AqImportEnabled, AqRootFolder, AqBookDiaryEnabled, AqBookDiaryAccId,

                AqBookDiaryUseRef,
                QpImportEnabled, QpRootFolder, QpDebtor, QpSob, QpEstimator, QpPaintRate,
                PpgImportEnabled, PpgRootFolder, PpgDebtorId, NewPpgImportEnabled, NewPpgExeFile, NewPpgUserName,
                EqScheme, MiscImportEnabled, MiscRootFolder, MiscSecondSaveFolder, MiscFieldOrder, FqImportEnabled,
                FqImageFolder, FqQuoter, FqUseNamedPipe, QuotimImportEnabled, QuotimFolder, SamImportEnabled,
                SamFolder, SamUseComments, CqImportEnabled, OrmUserName, OrmPassword,
                PtUserName, PtPassword, WsTempPath,
                AttShouldResizeImages, AttResizeImageMaxWidth, AttResizeImageMaxHeight, AttKeepAspectRatio,
                AttIncludeRegNumber, AttIncludeJobId, AttIncludeDateStamp, AttIncludeTimeStamp, Att2MetaFields,
                AttFontSize, AttAddPadding, AttRightTopOutput
            };

            CoreLibraryUi.Config.AutoConfig.SaveElements(GlobalInst.Config.Section, _ini, controls);
            // Stored as the numeric index, so the item order in the combo box must stay in step
            // with the cases in GetMiscDescText and with values already saved.
            GlobalInst.Config.WriteSetting("MiscSaveType", MiscSaveType.SelectedIndex.ToString());
        }

        private void ReloadButton_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private async void OrmTestButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Saving first makes the ReadSetting calls below return the credentials currently
            // typed in the window.
            SaveSettings();

            string outputFolder = Path.Combine(GlobalInst.Pathes.GetAppFolder("DorneRen"), "data");
            string cookiesFile = Path.Combine(outputFolder, "orm_cookies.dat");

            // The ORM cookie file in the app's data folder is deleted before the attempt, and a
            // new empty CookieContainer is passed to HandleAuth.
            if (File.Exists(cookiesFile)) File.Delete(cookiesFile);
            
            string errors = null;

            // Any exception from HandleAuth counts as a failed login, and its message is shown in
            // the error dialog.
            try
            {
                var cookies = new CookieContainer();
                string username = GlobalInst.Config.ReadSetting("OrmUserName", "");
                string password = GlobalInst.Config.ReadSetting("OrmPassword", "");
                await OrmAuth.HandleAuth(username, password, cookies);
            }
            catch (Exception exception)
            {
                errors = exception.Message;
            }

            if (errors != null) await this.ShowMessageAsync("Error", $"Login or password seems to be wrong.\r\nError: {errors}");
            else await this.ShowMessageAsync("Information", "Username and password are valid");
        }

        /// <summary>
        /// Unlike the ORM test, this reads the credentials straight from the controls without
        /// saving. A false result and an exception are both reported as failure.
        /// </summary>
        private async void PtTestButton_OnClick(object sender, RoutedEventArgs e)
        {
            string errors = null;
            try
            {
                bool res = await Configurer.Upload.PartsTraderAuth.CheckAuth(PtUserName.Text, PtPassword.Password);
                if (!res) errors = "Bad credentials";
            }
            catch (Exception exception)
            {
                errors = exception.Message;
            }

            if (errors != null) await this.ShowMessageAsync("Error", $"Login or password seems to be wrong.\r\nError: {errors}");
            else await this.ShowMessageAsync("Information", "Username and password are valid");
        }

        /// <summary>
        /// Both field-order controls are hidden first and shown only for index 5 or above. For
        /// example, index 6 shows them and index 2 hides them. Hidden keeps their layout space
        /// reserved.
        /// </summary>
        private void MiscSaveTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MiscFieldOrder.Visibility = Visibility.Hidden;
            MiscFieldOrderText.Visibility = Visibility.Hidden;

            if (MiscSaveType.SelectedIndex >= 5)
            {
                MiscFieldOrder.Visibility = Visibility.Visible;
                MiscFieldOrderText.Visibility = Visibility.Visible;
            }

            MiscDescText.Text = GetMiscDescText(MiscSaveType.SelectedIndex);
        }

        /// <summary>
        /// Returns the help text for a save type. Index -1 (no selection) or any index outside 0–7
        /// gives an empty string.
        /// </summary>
        private string GetMiscDescText(int miscType)
        {
            switch (miscType)
            {
                case 0: return "Use job number (reference) as folder name. Photos stored with numeric indexes. \nExample: '1234/0001.jpg'";
                case 1: return "Use car registration as folder name. Photos stored with numeric indexes. \nExample: 'AAA444/0001.jpg'";
                case 2: return "Combine previous two types and double save photos. \nOne folder is job number, second folder is car registration.";
                case 3: return "Use current date in 'yyyy_MM_dd' format as folder name. Photos stored with numeric indexes. \nExample: '2019_10_20/0001.jpg'";
                case 4: return "Use car registration, make, model and customer name as folder name. \nImporter mathes folder by leading car reg. Example: 'AAA444_Toyota_Camry_John_Deer/0001.jpg'";
                case 5: return "Save all images in one folder. Image name is created from custom fields. \nCustom field indexes are set in the input below. Example: 'first_second_0001.jpg'";
                case 6: return "Use first custom field as folder name. Use custom fields to create photo name. \nCustom field indexes for photo name are the input below. Example: 'first/first_second_0001.jpg'";
                case 7: return "Use job number + car registration as folder name. Use same name for each photo. \nExample: '1111_AAA444/1111_AAA444_0001.jpg'";
            }

            return "";
        }

        private void BrimeVioImagesDirChange_Click(object sender, RoutedEventArgs e)
        {
            ChooseDirectoryAndSetToTextBox(AqRootFolder);
        }

        private void QuotePlusImagesDirChange_Click(object sender, RoutedEventArgs e)
        {
            ChooseDirectoryAndSetToTextBox(QpRootFolder);
        }

        private void PpgImagesDirChange_Click(object sender, RoutedEventArgs e)
        {
            ChooseDirectoryAndSetToTextBox(PpgRootFolder);
        }
  
        private void MiscImagesDirChange_Click(object sender, RoutedEventArgs e)
        {
            ChooseDirectoryAndSetToTextBox(MiscRootFolder);
        }
	    
	    private void MiscSecondSaveDirChange_Click(object sender, RoutedEventArgs e)
	    {
	        ChooseDirectoryAndSetToTextBox(MiscSecondSaveFolder);
	    }

	    private void FqImagesDirChange_OnClick(object sender, RoutedEventArgs e)
	    {
		    ChooseDirectoryAndSetToTextBox(FqImageFolder);
	    }
	    
	    private void QuotimDirChange_Click(object sender, RoutedEventArgs e)
	    {
		    ChooseDirectoryAndSetToTextBox(QuotimFolder);
        }

	    private void WsTargetDirButton_OnClick(object sender, RoutedEventArgs e)
	    {
		    ChooseDirectoryAndSetToTextBox(WsTempPath);
	    }

	    private void SamDirChange_Click(object sender, RoutedEventArgs e)
	    {
	        ChooseDirectoryAndSetToTextBox(SamFolder);
	    }

	    private void NewPpgChangeButton_OnClick(object sender, RoutedEventArgs e)
	    {
	        var dlg = new OpenFileDialog()
	        {
	            DefaultExt = ".exe",
	            FileName = "EQ.exe",
	            Title = "Please select EQ executable",
	            Filter = "Executable files (*.exe)|*.exe|All files (*.*)|*.*"
	        };

	        // A cancelled dialog yields an empty string, so the early return keeps the current
	        // path.
	        string res = dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK ? string.Empty : dlg.FileName;
	        if (string.IsNullOrWhiteSpace(res)) return;
	        NewPpgExeFile.Text = res;
	    }

	    /// <summary>
	    /// Shared by every folder button. If the dialog is cancelled or returns a blank path, the
	    /// text box keeps its current value.
	    /// </summary>
	    private void ChooseDirectoryAndSetToTextBox(TextBox textBox)
	    {
	        var dlg = new FolderBrowserDialog {Description = "Select the output folder"};
	        string res = dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK? string.Empty : dlg.SelectedPath;
	        if (string.IsNullOrWhiteSpace(res)) return;
	        textBox.Text = res;
	    }

	    private void QuotePlusPaintRate_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Matches any run of characters other than digits, '.' and '-'. If the incoming text
			// contains one, the event is marked handled and the input is dropped. For example, "5"
			// is accepted and "a" is rejected. Only the newly typed text is checked, not the whole
			// field.
			var regex = new Regex("[^0-9.-]+"); 
			e.Handled = regex.IsMatch(e.Text); 
			
		}
	}
}
