/*
 * Saves an estimate's photos to disk following the Misc settings. A save type picks the folder
 * layout, photos are numbered on from those already there, and each one is written through
 * MiscTools.DoubleSaveAction. Other systems reuse ProcessPhotos with their own root folder.
 */
using DorneRen.Common;
using DorneRen.Core;
using DorneRen.ImportLogic.MiscHelper;
using CoreLibrary;
using System;
using System.Collections.Generic;
using System.IO;

namespace DorneRen.ImportLogic
{
    public class MiscIntegrator : IBatchSystem
    {
        public bool IsEnabled() { return GlobalInst.Config.ReadBoolSetting("MiscImportEnabled"); }

        public static string AppFolder { get { return GlobalInst.Config.ReadSetting("MiscRootFolder", ""); } }
        public string GetName() { return "Misc"; }

        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {
            int saveType;
            // A missing or non-numeric MiscSaveType leaves saveType at 0, the job-number layout.
            int.TryParse(GlobalInst.Config.ReadSetting("MiscSaveType", "0"), out saveType);
            Directory.CreateDirectory(AppFolder);

            // Types 5 to 8 go to their own classes; every other value goes to ProcessPhotos, where
            // 0 to 4 choose a layout.
            switch (saveType)
            {
                case 5: new MiscFlatStructure().HandleEstimate(photos, est); break;
                case 6: new MiscCustomNaming().HandleEstimate(photos, est); break;
                case 7: new MiscRalvador().HandleEstimate(photos, est); break;
                case 8: new MiscSymetro().HandleEstimate(photos, est); break;
                default: ProcessPhotos(AppFolder, est, photos, saveType, GetName()); break;
            }
        }

        /// <summary> Saves the photos by save type 0 to 4 into the root folder, numbering on from the last photo there </summary>
        public void ProcessPhotos(string rootFolder, Estimate est, List<PhotoObject> photos, int saveType, string systemName)
        {
            Directory.CreateDirectory(rootFolder);
            //Only Misc photos go to the Misc backup folders, and only Misc numbers a "000" job on from the last folder
            bool isMisc = systemName == GetName();
            var folders = new List<string>();
            // Type 0 uses the job number, 1 the car reg, 3 today's date as yyyy_MM_dd and 4 a
            // folder per car. Type 2 fills both job and reg folders, so each photo is saved twice.
            if (saveType == 0 || saveType == 2) folders.Add(GetJobFolder(rootFolder, est, isMisc));
            if (saveType == 1 || saveType == 2) folders.Add(Utils.MakeValidFileName(est.CarReg));
            if (saveType == 3) folders.Add(string.Format("{0:yyyy_MM_dd}", DateTime.Now));
            if (saveType == 4) folders.Add(GetCarFolder(rootFolder, est));

            // For any system other than Misc these stay "", and that is what reaches
            // DoubleSaveAction as the backup paths.
            string secondSavePath = isMisc ? GlobalInst.Config.ReadSetting("MiscSecondSaveFolder", "") : "";
            string thirdSavePath = isMisc ? GlobalInst.Config.ReadSetting("MiscThirdSaveFolder", "") : "";

            foreach (string folder in folders)
            {
                string dest = Path.Combine(rootFolder, folder);
                Directory.CreateDirectory(dest);
                // Numbering restarts in each folder from the highest number already there, so with
                // 0003.jpg present the next photo is 0004.
                int i = Utils.ExtractLastImageIndex(dest, "", "*.*", 0);
                foreach (PhotoObject photo in photos)
                {
                    i++;
                    // The path stays relative to the root and is passed along with the root and
                    // backup folders.
                    string partialLocation = Path.Combine(folder, string.Format("{0:0000}.{1}", i, photo.Ext));
                    MiscTools.DoubleSaveAction(partialLocation, rootFolder, secondSavePath, thirdSavePath, photo);
                }
            }
            LogHelper.InfoFormat("{0}: {1} photos saved", systemName, photos.Count);
        }

        private static string GetJobFolder(string rootFolder, Estimate est, bool isMisc)
        {
            // For Misc, a "000" job number takes the folder number one past
            // MiscTools.GetLastFolderIndex, so last folder 41 gives 42.
            if (isMisc && est.JobNum == "000")
                return (MiscTools.GetLastFolderIndex(rootFolder) + 1).ToString();
            return Utils.MakeValidFileName(est.JobNum);
        }

        private static string GetCarFolder(string rootFolder, Estimate est)
        {
            // A folder that GetFolderStartsWithQuoteName finds for the car reg is reused, so later
            // photos of the same car join it.
            string existing = MiscTools.GetFolderStartsWithQuoteName(rootFolder, est.CarReg);
            if (existing != null)
                return existing;

            CarInfoX carInfo = RegInfo.GetCarInfoX(est) ?? new CarInfoX();
            MetaFilled meta = MetaHelpers.FillMetaData(est.MetaData);
            // Joins reg, make, model and the metadata full name with "_" and turns spaces into
            // "_"; when the lookup returns null, a blank CarInfoX stands in.
            string name = string.Join("_", est.CarReg, carInfo.Make, carInfo.Model, meta.FullName).Replace(' ', '_');
            return Utils.MakeValidFileName(name);
        }
    }
}
