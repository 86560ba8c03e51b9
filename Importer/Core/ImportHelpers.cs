/*
 * Handles the server calls in the import cycle. GetImporterData first asks whether the account has
 * unread items. Only when the answer is not "0" does it post the account code and device
 * information to fetch them, then deserialize the JSON array into estimates. SetProcessedState
 * reports back per estimate, and UpdateJobNum sends a record's job identifier.
 */
using System;
using System.Collections.Generic;
using DorneRen.Common;
using CoreLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorneRen.Core
{
    public class ImportHelpers
    {
        public static void UpdateJobNum(string recordId, string jobId)
        {
            var json = new JObject();
            json.Add(new JProperty("accCode", GlobalInst.Config.GetAccountCode()));
            json.Add(new JProperty("recordId", recordId));
            json.Add(new JProperty("jobId", jobId));
            string content = json.ToString();

            var responseString = WeServerRequest.HttpPostJson("update-job-num", content);
            CommonTools.CheckJson(responseString);
        }

        public static void SetProcessedState(string estId, bool isProcessed)
        {

            string accCode = GlobalInst.Config.GetAccountCode();
            var json = new JObject();
            json.Add(new JProperty("accountCode", accCode));
            json.Add(new JProperty("isProcessed", isProcessed));
            json.Add(new JProperty("estId", estId));
            // Device details are added to the same JSON object before posting, and the server's
            // reply to this post is not read.
            AppGuard.AddDeviceInfo(json, accCode, "Importer", "231");

            WeServerRequest.HttpPostJson("set-importer-processed", json.ToString());
        }

        public static List<Estimate> GetImporterData()
        {
            var responseStr = QueryForImporterData();
            // Any exception from this check escapes unwrapped, because it sits outside the try
            // block below.
            CommonTools.CheckJsonArray(responseStr);
            try
            {
                return JsonConvert.DeserializeObject<List<Estimate>>(responseStr);
            }
            catch (Exception err)
            {
                GlobalInst.VisualLogger.LogException(err, true, responseStr);
                throw new Exception("Error in getting Importer data!");
            }
        }
        
        private static string QueryForImporterData()
        {
            string accCode = GlobalInst.Config.GetAccountCode();
            string responseStr = WeServerRequest.HttpGet("importer/has-unread/" + accCode);

            // A reply of exactly "0" means there is nothing to fetch. Returning "[]" lets the
            // caller deserialize an empty list without a second request.
            if (responseStr == "0")
            {
                return "[]";
            }
            var json = new JObject();
            json.Add(new JProperty("accountCode", accCode));
            AppGuard.AddDeviceInfo(json, accCode, "Importer", "231");

            return WeServerRequest.HttpPostJson("get-importer-data", json.ToString());
        }
    }
}
