/*
 * Exports an estimate to the quotation system's folder. It creates one folder per job number,
 * holding an optional notes file and a metadata.kvp file of key=value lines. The photos themselves
 * are handed to MiscIntegrator along with this system's folder and name. The metadata lists the
 * registration, the photo count, car details (only for job number "000") and customer fields taken
 * from the estimate's metadata. The enabled flag and the folder are read from configuration on
 * every call.
 */
using DorneRen.Common;
using DorneRen.Core;
using CoreLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace DorneRen.ImportLogic
{
    public class QuotimIntegrator : IBatchSystem
    {
        public bool IsEnabled() { return GlobalInst.Config.ReadBoolSetting("QuotimImportEnabled"); }

        public static string AppFolder { get { return GlobalInst.Config.ReadSetting("QuotimFolder", ""); } }
        public string GetName() { return "Quotimation"; }

        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {
            //Export the raw photos in the working directory and create a targeted metadata file
            string dest = Path.Combine(AppFolder, Utils.MakeValidFileName(est.JobNum));
            Directory.CreateDirectory(dest);

            //Write the notes to the job notes file
            if (!string.IsNullOrEmpty(est.Notes))
                File.WriteAllText(Path.Combine(dest, "notes.txt"), est.Notes);

            //Generate metadata
            List<string> metadataLines = new List<string> { "rego=" + est.CarReg, "img-count=" + photos.Count };
            //Add car data
            if (est.JobNum == "000")
            {
                // Car details are gathered only when the job number is exactly "000"; other jobs
                // get no make, model or expiry lines.
                List<string> carData = ProcessCarInfo(est);
                metadataLines.AddRange(carData);
            }

            List<string> userDataLines = ProcessUserMetadata(est);
            metadataLines.AddRange(userDataLines);

            //Add photo data
            MiscIntegrator miscData = new MiscIntegrator();
            // Photos are processed before metadata.kvp is written, so the metadata file is only
            // written once the photo step has returned without throwing.
            miscData.ProcessPhotos(AppFolder, est, photos, 0, GetName());

            // Each entry becomes its own line, for example "rego=..." followed by "img-count=3".
            string metadata = string.Join(Environment.NewLine, metadataLines.ToArray());
            File.WriteAllText(Path.Combine(dest, "metadata.kvp"), metadata);
            LogHelper.InfoFormat("Quotimation metadata was saved.");
        }

        private static List<string> ProcessCarInfo(Estimate est)
        {

            List<string> dataLines = new List<string>();
            // Any failure in the lookup or in date parsing is logged locally and remotely and then
            // swallowed, so the export still goes on. If parsing throws after the list is built,
            // the make and model lines are kept but the expiry lines from that point on are lost.
            try
            {
                CarInfoX carInfoResult = RegInfo.GetCarInfoX(est);
                // A null result leaves the list empty, so nothing is added to the metadata.
                if (carInfoResult != null)
                {
                    dataLines = new List<string>
                                    {
                                        "make=" + carInfoResult.Make,
                                        "model=" + carInfoResult.Model,
                                        "colour=" + carInfoResult.MainColor,
                                        "vin=" + carInfoResult.Vin,
                                        "chassis-number=" + carInfoResult.Chassis
                                    };

                    string wofExpiry = TransformDate(carInfoResult.WofExpiry);
                    // An empty expiry produces no line at all rather than a key with an empty
                    // value.
                    if (wofExpiry != "")
                        dataLines.Add("warrant-of-fitness-expiry=" + wofExpiry);
                    string regoExpiry = TransformDate(carInfoResult.LicenceExpiry);
                    if (regoExpiry != "")
                        dataLines.Add("rego-expiry=" + regoExpiry);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Warn(ex.ToString());
                GlobalInst.RemoteLog.LogException(ex, false, "");
            }
            return dataLines;
        }

        private static List<string> ProcessUserMetadata(Estimate est)
        {
            List<string> userDataLines = new List<string>();

            //Add associated user system metadata
            MetaFilled metaFilled = MetaHelpers.FillMetaData(est.MetaData);

            // These keys use underscores, unlike the hyphenated car keys above.
            userDataLines.Add("customer_name=" + metaFilled.FullName);
            userDataLines.Add("phone_number=" + metaFilled.PhoneNum);
            userDataLines.Add("address=" + metaFilled.Address);
            userDataLines.Add("claim_number=" + metaFilled.ClaimNum);

            return userDataLines;
        }

        public static string TransformDate(string input)
        {
            string result = "";
            if (input != "")
            {
                // Input must be exactly "yyyy-MM-dd HH:mm:ss"; any other shape makes ParseExact
                // throw a FormatException, which ProcessCarInfo catches. The output drops the time
                // and reorders the date to day-month-year.
                DateTime parsedDate = DateTime.ParseExact(input, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                result = string.Format("{0:dd-MM-yyyy}", parsedDate);
            }
            return result;
        }
    }
}
