/*
 * Gathers vehicle details for an estimate as a CarInfoX. When the estimate already carries vehicle
 * data, make, model and color are copied from it, with nulls turned into empty strings. Otherwise
 * the estimate's country is parsed, defaulting to Nz, and only for Nz is a lookup by registration
 * number posted to the server. Lookup errors are logged and yield null. Callers must therefore
 * handle a null result for other countries or failed lookups.
 */
using System;
using System.Reflection;
using DorneRen.Core;
using DorneRen.Common;
using CoreLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorneRen.Core
{
    /// <summary> Retrieves vehicle information from the API provider </summary>
    public class RegInfo  
    {        
        ///<summary> Chrome User Agent for simulating Chrome Browser </summary>
        public static string ChromeUserAgent =
          "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko)"
          + " Chrome/31.0.1650.57 Safari/537.36";  
        
        /// <summary>Gets vehicle data</summary>
        public static CarInfoX GetCarInfoX(Estimate est)
        {
            CarInfoX info = null;
            if (est.VehicleData == null)
            {
                Country country;
                // Parsing ignores case, so "NZ" and "nz" both match. A null or unknown country
                // falls back to Nz.
                if(!Enum.TryParse(est.Country, true, out country)) 
                {
                    country = Country.Nz;
                }
               
                if (country == Country.Nz)
                {
                    info = GetCarJamInfo(est.CarReg);
                    if (info != null) 
                    { 
                        LogHelper.Info("CarJam information fetched");
                    }
                }
            }
            else
            {
                // Only three fields are filled here; the rest keep their empty-string defaults.
                info = new CarInfoX();
                info.Make = est.VehicleData.Make ?? "";
                info.Model = est.VehicleData.Model ?? "";
                info.MainColor = est.VehicleData.Color ?? "";                
                LogHelper.Info("Using car recognition information");
            }
            return info;

        }

        private static CarInfoX GetCarJamInfo(string regNum)
        {
            try
            {
                string accCode = GlobalInst.Config.GetAccountCode();
                var json = new JObject();
                json.Add(new JProperty("request", "GetCarJamData"));
                json.Add(new JProperty("accountCode", accCode));
                json.Add(new JProperty("regNumber", regNum));
                string content = json.ToString();
                
                // This call takes no path, so the operation name travels in the body as the
                // request property.
                var responseString = WeServerRequest.HttpPostJsonOld(content);
                CommonTools.CheckJson(responseString);
    
                return JsonConvert.DeserializeObject<CarInfoX>(responseString);
            }
            catch(Exception err) 
            { 
                GlobalInst.RemoteLog.LogMsg(err.ToString());
                LogHelper.Warn(err.ToString());
            }
            return null;
        }
    }
}

namespace DorneRen.Common
{
    /// <summary>
    /// JsonConvert fills these fields by matching them to the reply's JSON keys. Every field starts
    /// empty, so a key absent from the reply leaves "" rather than null.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "-rename")]
    public class CarInfoX
    {
        public string Make = "";
        public string Model = "";
        public string SubModel = "";
        public string MainColor = "";
        public string Vin = "";
        public string OdometerReading = "";
        public string ManufactureYear = "";
        public string WofExpiry = "";
        public string LicenceExpiry = "";

        public string Chassis = "";

    }
}
