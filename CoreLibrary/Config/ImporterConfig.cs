/*
 * Keeps every setting as a key in the Settings section of Importer.ini in the app folder. A new
 * IniRw2 reads or rewrites that file on each call, so a change is seen at the very next read. A
 * missing key reads as the given default, or as an empty string.
 */
namespace CoreLibrary.Config
{
    using System;
    using System.IO;
    using CoreLibrary.LicenseModules;

    /// <summary>
    /// The Importer's settings: one ini file in the app folder, shared with the Configurer.
    /// </summary>
    public class ImporterConfig : IAccModifier
    {
        private const string FileName = "Importer.ini";

        private const string AccountCodeKey = "AccountCode";

        public string Section
        {
            get { return "Settings"; }
        }

        public IniRw2 GetIni()
        {
            return new IniRw2(Path.Combine(GlobalInst.Pathes.GetAppFolder(), FileName));
        }

        public string GetAccountCode()
        {
            return ReadSetting(AccountCodeKey);
        }

        public void SetAccountCode(string accountCode)
        {
            WriteSetting(AccountCodeKey, accountCode);
        }

        public string ReadSetting(string name)
        {
            return ReadSetting(name, "");
        }

        public string ReadSetting(string name, string defaultValue)
        {
            return GetIni().Read(Section, name) ?? defaultValue;
        }

        public bool ReadBoolSetting(string name)
        {
            // Only "True" in any letter case counts as true, so a missing key or any other text
            // reads as false.
            return string.Equals(ReadSetting(name), "True", StringComparison.OrdinalIgnoreCase);
        }

        public void WriteSetting(string name, string value)
        {
            GetIni().Write(Section, name, value);
        }
    }
}
