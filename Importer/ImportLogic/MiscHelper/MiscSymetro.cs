/*
 * Files photos under a site folder and a contract-number subfolder inside the misc application
 * folder, both taken from fixed metadata positions. Each file is named from the configured fields,
 * today's date and a four-digit running number. Unlike the backup-aware handlers, it writes each
 * photo straight to this one location with no extra copies.
 */
using DorneRen.Common;
using DorneRen.Core;
using CoreLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DorneRen.ImportLogic.MiscHelper
{
    public class MiscSymetro
    {
        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {

            LogHelper.LogVisual("Processing custom naming batch...");

            // Position 1 must hold the location and position 0 the contract number. GetCustomField
            // throws if the metadata is too short, and the empty checks reject blank values.
            string rawLocation = GetCustomField(est, 1, "Location");
            if (string.IsNullOrEmpty(rawLocation)) throw new Exception("Location is empty!");
            string siteFolder = ParseLocation(rawLocation);

            string contractNumber = GetCustomField(est, 0, "Contract Number");
            if (string.IsNullOrEmpty(contractNumber)) throw new Exception("Contract Number is empty!");

            string path = Path.Combine(MiscIntegrator.AppFolder, siteFolder, contractNumber);
            Directory.CreateDirectory(path);

            List<int> nameParts = Utils.ProcessMiscFieldOrder();

            List<string> extractedNameParts = new List<string>();

            foreach (int part in nameParts)
            {
                if(part<est.MetaData.Count)
                    extractedNameParts.Add(est.MetaData[part].Value);
            }

            // The date becomes part of corePart and so of the search pattern below, which means
            // files saved on other days do not match when the last index is looked up.
            extractedNameParts.Add(String.Format("{0:yyyyMMdd}", DateTime.Now));

            string corePart = string.Join("_", extractedNameParts) + "_";

            corePart = Utils.MakeValidFileName(corePart);

            //Smart file numbering
            int i = GetFileIndex(path, corePart, "*");

            foreach (PhotoObject photo in photos)
            {
                i++;
                string nameCore = string.Format("{0}{1:0000}.{2}", corePart, i, photo.Ext);
                string partialLocation = Path.Combine(siteFolder, contractNumber, nameCore);
                var photoLocation = Path.Combine(MiscIntegrator.AppFolder, partialLocation);
                // Writes directly instead of going through DoubleSaveAction, so no second or third
                // save folder is used.
                Utils.WriteMemoryStream(photoLocation, photo.Data);
                LogHelper.InfoFormat("Misc image was saved: {0}", photoLocation);
            }
        }

        private static int GetFileIndex(string folder, string corePart, string ext)
        {
            return Utils.ExtractLastImageIndex(folder, corePart, corePart + "*." + ext, 0);
        }

        private static string ParseLocation(string rawLocation)
        {
            //Remove errors off the end e.g. OXD_033_ErS
            string[] fragments = rawLocation.Split('_');
            // A value with no underscore comes back whole, since Split then returns the entire
            // string as the only fragment.
            return fragments[0];
        }

        private static string GetCustomField(Estimate est, int pos, string desc)
        {
            if (!(pos < est.MetaData.Count))
                throw new Exception(string.Format("Index too big for {0}", desc));

            string nameResult = est.MetaData[pos].Value;
            nameResult = Utils.MakeValidFileName(nameResult);
            return nameResult;
        }

    }
}
