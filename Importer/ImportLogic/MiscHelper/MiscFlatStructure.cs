/*
 * Saves a batch of photos straight into the misc application folder with no subfolder. Each file
 * is named from configured metadata fields plus a four-digit running number that continues from
 * the highest existing index.
 */
using DorneRen.Common;
using DorneRen.Core;
using CoreLibrary;
using System.Collections.Generic;

namespace DorneRen.ImportLogic.MiscHelper
{
    public class MiscFlatStructure
    {
        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {
            LogHelper.LogVisual("Processing flat structure batch...");
            List<int> nameParts = Utils.ProcessMiscFieldOrder();
            List<string> extractNameParts = new List<string>();
            foreach (int part in nameParts)
            {
                if(part<est.MetaData.Count)
                    extractNameParts.Add(est.MetaData[part].Value);
            }
            string corePart = string.Join("_", extractNameParts) + "_";
            corePart = Utils.MakeValidFileName(corePart);
            //Backup save folders
            string secondSavePath = GlobalInst.Config.ReadSetting("MiscSecondSaveFolder", "");
            string thirdSavePath = GlobalInst.Config.ReadSetting("MiscThirdSaveFolder", "");

            //Smart file numbering
            int i = GetFileIndex(MiscIntegrator.AppFolder, corePart, "jpg");
            foreach (PhotoObject photo in photos)
            {
                i++;
                // The extension is fixed to jpg here rather than taken from the photo's Ext. The
                // number is padded to four digits and simply grows to five past 9999.
                string partialLocation = string.Format("{0}{1:0000}.{2}", corePart, i, "jpg");
                MiscTools.DoubleSaveAction(partialLocation, MiscIntegrator.AppFolder, secondSavePath, thirdSavePath, photo);
            }
        }
        private static int GetFileIndex(string folder, string corePart, string ext)
        {
            return Utils.ExtractLastImageIndex(folder, corePart, corePart + "*." + ext, 0);
        }
    }
}
