/*
 * Resolves the folder where the application keeps its data, either per user or machine-wide.
 * CheckIsService tests an executable path, and a caller can store the result in IsService.
 * GetAppFolder then reads IsService to choose the base folder.
 */
namespace CoreLibrary
{
    using System;
    using System.IO;
    using System.Reflection;

    public class Pathes
    {
        public bool IsService
        {
            get;
            set;
        }

        public string AppFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Neither default is derived from the environment, so IsService stays false until a caller
        /// sets it.
        /// </summary>
        public Pathes()
        {
            AppFolder = "undefined";
            IsService = false;
        }

        public bool CheckIsService(string exeLocation)
        {
            var commonApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The match is a case-insensitive substring test anywhere in the path. For example,
            // with the common folder at C:\ProgramData, the path C:\ProgramData\Tool\tool.exe
            // matches.
            return exeLocation.IndexOf(commonApp, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public string GetAppFolder(string appFolder)
        {
            var folderSpecial = IsService ? 
                Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData;
            // If the folder name is rooted, Path.Combine returns it alone and ignores the special
            // folder.
            return Path.Combine(Environment.GetFolderPath(folderSpecial), appFolder);
        }

        public string GetAppFolder()
        {
            return GetAppFolder(AppFolder);
        }

        public static string GetExeFolder()
        {
            // This is the entry assembly's directory, which can differ from the current working
            // directory.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
    }
}
