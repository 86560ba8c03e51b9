/*
 * Saves a batch of photos into a folder under the misc application folder. The folder is named
 * from the estimate's first metadata entry. Each file name is built from configured metadata
 * fields plus a four-digit running number. Numbering continues from the highest index already
 * found in that folder, so repeated batches for the same estimate add files rather than overwrite
 * them. Each photo is passed on together with the second and third backup folders from
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DorneRen.Common;
using DorneRen.Core;
using CoreLibrary;

namespace DorneRen.ImportLogic.MiscHelper
{
    public class MiscCustomNaming
    {
        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {
            LogHelper.LogVisual("Processing custom naming batch...");
            //The name of the top-level folder is given by the first meta type 
            string quoteName = String.Join("_", est.MetaData.Take(1));
            // Only the first metadata entry names the folder, so an estimate with no metadata
            // stops here before any folder is created.
            if (string.IsNullOrEmpty(quoteName)) throw new Exception("Quote name is null or empty!");
            quoteName = Utils.MakeValidFileName(quoteName);
            string wd = Path.Combine(MiscIntegrator.AppFolder, quoteName);
            Directory.CreateDirectory(wd);

            List<int> nameParts = Utils.ProcessMiscFieldOrder();

            List<string> extractedNameParts = new List<string>();
            foreach (int part in nameParts)
            {
                // Indices past the end of the metadata are skipped, so a field order longer than
                // the estimate's metadata still yields a name.
                if (part < est.MetaData.Count) extractedNameParts.Add(est.MetaData[part].Value);
            }
            string corePart = string.Join("_", extractedNameParts) + "_";
            corePart = Utils.MakeValidFileName(corePart);

            string secondSavePath = GlobalInst.Config.ReadSetting("MiscSecondSaveFolder", "");
            string thirdSavePath = GlobalInst.Config.ReadSetting("MiscThirdSaveFolder", "");

            //Smart file numbering
            int i = GetFileIndex(wd, corePart, "*");
            foreach (PhotoObject photo in photos)
            {
                i++;
                // With corePart "A_B_" and a last index of 5, the first photo becomes "A_B_0006"
                // plus its own extension, inside the quote folder.
                string partialLocation = Path.Combine(quoteName, String.Format("{0}{1:0000}.{2}", corePart, i, photo.Ext));
                MiscTools.DoubleSaveAction(partialLocation, MiscIntegrator.AppFolder, secondSavePath, thirdSavePath, photo);
            }
        }

        private static int GetFileIndex(string folder, string corePart, string ext)
        {
            return Utils.ExtractLastImageIndex(folder, corePart, corePart + "*." + ext, 0);
        }
    }
}
