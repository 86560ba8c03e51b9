/*
 * Holds, as one bundle, the app details, a logger, the account-code store and the user dialogs
 * handed to the license code. It also holds that code's answer: whether to update, and from where.
 */
using CoreLibrary.Log;

namespace CoreLibrary.LicenseModules
{
    public class LicenseConfig
    {
        public string AppFolder;
        public string AppName;
        public int AppVersion;
        public IAccModifier AccModifier;
        public ILogger Logger;
        public IWaitForm WaitForm;
        public IGetInfoForm GetInfoForm;
        public IMessageShow MessageShow;
    }

    public class LicenseResponse
    {
        public bool ShouldUpdate;
        public string UpdateUrl;
    }

    /// <summary>
    /// ImporterConfig implements this by keeping the code under its AccountCode setting.
    /// </summary>
    public interface IAccModifier
    {
        string GetAccountCode();

        void SetAccountCode(string accountCode);
    }

    public interface IWaitForm
    {
        void UnblockingWait(string message);

        void Close();
    }

    public interface IGetInfoForm
    {
        bool GetInfo(out string info);
    }

    public interface IMessageShow
    {
        void ShowMessage(string title, string text);
    }
}
