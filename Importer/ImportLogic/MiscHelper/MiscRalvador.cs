/*
 * Saves photos into a folder named from the estimate's car registration and job number. Each file
 * is prefixed with those same two values and "_image_", followed by a three-digit running number.
 * Numbering continues from the highest index already in that folder, and only one backup folder is
 * passed on, with the third left empty.
 */
using DorneRen.Common;
using DorneRen.Core;
using CoreLibrary;
using System;
using System.Collections.Generic;
using System.IO;

namespace DorneRen.ImportLogic.MiscHelper
{
    public class MiscRalvador
    {
        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {
            LogHelper.LogVisual("Processing flat structure batch...");
            /* Export the raw photos in the working directory */
            string quoteName = est.CarReg + "_" + est.JobNum;
            quoteName = Utils.MakeValidFileName(quoteName);
            string wd = Path.Combine(MiscIntegrator.AppFolder, quoteName);

            string namePrefix = Utils.MakeValidFileName(est.CarReg + "_" + est.JobNum + "_image_");

            Directory.CreateDirectory(wd);

            string secondSavePath = GlobalInst.Config.ReadSetting("MiscSecondSaveFolder", "");

            //Smart file numbering
            int i = Utils.ExtractLastImageIndex(wd, namePrefix, namePrefix + "*.*", 0);

            foreach (PhotoObject photo in photos)
            {
                i++;
                // With the prefix "ABC_12_image_" and a last index of 41, the next photo is
                // "ABC_12_image_042" plus its extension.
                string partialLocation = Path.Combine(quoteName, String.Format("{0}{1:000}.{2}", namePrefix, i, photo.Ext));
                MiscTools.DoubleSaveAction(partialLocation, MiscIntegrator.AppFolder, secondSavePath, "", photo);
            }
        }
    }
}
