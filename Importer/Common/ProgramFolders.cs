/*
 * Locates two installation folders on this machine and records the result in the shared
 * configuration. For each folder it reads the stored path and searches for a valid folder. On
 * success it writes back the found path plus an enabled flag of "True"; otherwise it only sets the
 * flag to "False". A folder of the first kind is valid when it holds a livedata subfolder, and one
 * of the second kind when it holds AqQte.mdb. The search tries the stored path first, then a
 * nearby candidate, then fixed folder names at the root of every fixed or network drive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorneRen.Common;
using CoreLibrary;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace DorneRen.Common
{
    public static class ProgramFolders
    {
        public static void SetupDirectories()
        {
            string storedQpPath = GlobalInst.Config.ReadSetting("QpRootFolder");
            string storedAqPath = GlobalInst.Config.ReadSetting("AqRootFolder");

            string valueQp;
            // On failure the stored QpRootFolder is left untouched and only the enabled flag
            // changes, so a later run still retries that stored path first.
            if (FindQpDirectory(storedQpPath, out valueQp))
            {
                GlobalInst.Config.WriteSetting("QpRootFolder", valueQp);
                GlobalInst.Config.WriteSetting("QpImportEnabled", "True");
                LogHelper.Info("SetupDirectories: QP Folder was found");
            }
            else
            {
                GlobalInst.Config.WriteSetting("QpImportEnabled", "False");
                LogHelper.Info("SetupDirectories: QP Folder was not found");
            }

            string valueAq;
            if (FindAqDirectory(storedAqPath, out valueAq))
            {
                GlobalInst.Config.WriteSetting("AqRootFolder", valueAq);
                GlobalInst.Config.WriteSetting("AqImportEnabled", "True");
                LogHelper.Info("SetupDirectories: AQ Folder was found");
            }
            else
            {
                GlobalInst.Config.WriteSetting("AqImportEnabled", "False");
                LogHelper.Info("SetupDirectories: AQ Folder was not found");
            }
        }

        /// <summary>
        /// Returns true with foundPath set to the first valid candidate, checked in this order: the
        /// stored path, the install root derived from a desktop shortcut, then a QPVDF folder on
        /// each listed drive. Otherwise it returns false with an empty path.
        /// </summary>
        private static bool FindQpDirectory(string initPath, out string foundPath)
        {
            // If DB Path was found and correct then skip
            if (QpFolderValid(initPath))
            {
                foundPath = initPath;
                return true;
            }

            // Try to find the QP desktop Icon
            string commonDesktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            commonDesktop = Path.Combine(commonDesktop, "QuotePlus.lnk");
            if (File.Exists(commonDesktop))
            {
                string iconTarget = GetShortcutTargetFile(commonDesktop);
                // Goes up two levels from the shortcut target, from file to folder and then to
                // that folder's parent. For example, C:\QPVDF\bin\app.exe yields C:\QPVDF.
                foundPath = Directory.GetParent(Path.GetDirectoryName(iconTarget)).FullName;

                if (QpFolderValid(foundPath))
                {
                    return true;
                }
            }

            // Try to find QPVDF
            var drives = ListDrives();

            foreach (var driveRoot in drives)
            {
                foundPath = Path.Combine(driveRoot, "QPVDF");
                if (QpFolderValid(foundPath))
                {
                    return true;
                }
            }

            foundPath = "";
            return false;
        }

        /// <summary>
        /// Uses the same search order as the other folder, except that the second candidate is the
        /// parent of the stored folder. Each drive is also tried for two folder names, aqwin before
        /// aqsmall.
        /// </summary>
        private static bool FindAqDirectory(string initPath, out string foundPath)
        {
            // If DB Path was found and correct then skip
            if (AqFolderValid(initPath))
            {
                foundPath = initPath;
                return true;
            }

            // Try the parent of the stored folder
            if (Directory.Exists(initPath))
            {
                // Directory.Exists has already proven initPath non-empty, so indexing the last
                // character is safe. The trailing separator is stripped because
                // Directory.GetParent on "D:\aqwin\data\" returns "D:\aqwin\data" rather than
                // "D:\aqwin".
                if (initPath[initPath.Length-1] == '\\' || initPath[initPath.Length-1] == '/')
                {
                    initPath = initPath.Remove(initPath.Length-1);
                }
                
                foundPath = Directory.GetParent(initPath).FullName;
                if (AqFolderValid(foundPath))
                {
                    return true;
                }
            }

            // Try to find AQWIN/AQSMALL
            List<string> drives = ListDrives();
            foreach (var driveRoot in drives)
            {
                foundPath = Path.Combine(driveRoot, "aqwin");
                if (AqFolderValid(foundPath))
                {
                    return true;
                }

                foundPath = Path.Combine(driveRoot, "aqsmall");
                if (AqFolderValid(foundPath))
                {
                    return true;
                }
            }

            foundPath = "";
            return false;
        }

        private static bool AqFolderValid(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            return File.Exists(Path.Combine(path, "AqQte.mdb"));
        }
        
        private static bool QpFolderValid(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            
            return Directory.Exists(Path.Combine(path, "livedata"));
        }

        /// <summary>
        /// Returns root names such as "C:\" for fixed and network drives only, skipping removable,
        /// optical and other types. They come in the order DriveInfo.GetDrives reports them.
        /// </summary>
        private static List<string> ListDrives()
        {
            var result = new List<string>();
            var drives = DriveInfo.GetDrives();
            foreach (var driveInfo in drives)
            {
                string root = driveInfo.Name;
                switch (driveInfo.DriveType)
                {
                    case DriveType.Fixed:
                        result.Add(root);
                        break;
                    case DriveType.Network:
                        result.Add(root);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the target through the Windows Script Host COM object. CreateShortcut on an
        /// existing .lnk path loads it and writes nothing unless Save is called.
        /// </summary>
        private static string GetShortcutTargetFile(string shortcutFilename)
        {
            var shell = new WshShell();
            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutFilename);
            return shortcut.TargetPath;
        }
    }
    
    
}
