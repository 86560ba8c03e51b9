using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DorneRen.Common;
using DorneRen.Core;
using CoreLibrary;

namespace DorneRen.ImportLogic.MiscHelper
{
    public class MiscTools
    {
        /// <summary>
        /// The primary folder must already exist; only the backup folders are created here. An
        /// empty path turns that backup off.
        /// </summary>
        public static void DoubleSaveAction(string relativePath, string primarySavePath, string secondSavePath, string thirdSavePath, PhotoObject photo)
        {
            string photoLocation = Path.Combine(primarySavePath, relativePath);
            Utils.WriteMemoryStream(photoLocation, photo.Data);
            LogHelper.InfoFormat("Misc image was saved: {0}", photoLocation);
            if (secondSavePath != "")
            {
                photoLocation = Path.Combine(secondSavePath, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(photoLocation));
                Utils.WriteMemoryStream(photoLocation, photo.Data);
                LogHelper.InfoFormat("Misc image was saved: {0}", photoLocation);
            }
            if (thirdSavePath != "")
            {
                photoLocation = Path.Combine(thirdSavePath, relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(photoLocation));
                Utils.WriteMemoryStream(photoLocation, photo.Data);
                LogHelper.InfoFormat("Misc image was saved: {0}", photoLocation);
            }
        }

        /// <summary>
        /// Case-insensitive prefix match. It returns the first folder in GetDirectories order as a
        /// bare name, or null if none matches.
        /// </summary>
        public static string GetFolderStartsWithQuoteName(string rootFolder, string quoteName)
        {
            string[] directories = Directory.GetDirectories(rootFolder);
            foreach (var dir in directories)
            {
                string folderName = Path.GetFileName(dir);
                if (folderName.ToLowerInvariant().StartsWith(quoteName.ToLowerInvariant()))
                    return folderName;
            }
            return null;
        }

        /// <summary>
        /// Highest leading number among folder names: "7" and "12_x" give 12, and no numbered
        /// folders give 0.
        /// </summary>
        public static int GetLastFolderIndex(string rootFolder)
        {
            List<int> folderNumbers = new List<int>();

            var directories = Directory.GetDirectories(rootFolder);
            foreach (var dir in directories)
            {
                // The extension is dropped, so "7.old" counts as 7.
                string folderName = Path.GetFileNameWithoutExtension(dir);
                string[] fragments = folderName.Split('_');
                if (fragments.Length == 3)
                {
                    // Names split into 4-, 2- and 2-character parts have the shape of the type 3
                    // date folders and are skipped, so a year is not taken as a job number.
                    if (fragments[0].Length == 4 && fragments[1].Length == 2 && fragments[2].Length == 2)
                    {
                        continue;
                    }
                }
                
                int result;
                if (Int32.TryParse(fragments[0], out result))
                    folderNumbers.Add(result);
            }
            return folderNumbers.Count == 0 ? 0 : folderNumbers.Max();
        }
    }
}
