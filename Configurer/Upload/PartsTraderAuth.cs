/*
 * Checks a user name and password by posting them as JSON to the signin path under the PtSiteUrl
 * setting. Success means a status code of 200 and nothing else.
 */
using System;
using System.Threading.Tasks;
using CoreLibrary;
using Newtonsoft.Json.Linq;

namespace Configurer.Upload
{
    /// <summary>
    /// Signs in to PartsTrader at the address of the PtSiteUrl setting.
    /// </summary>
    public static class PartsTraderAuth
    {
        public static async Task<bool> CheckAuth(string userName, string password)
        {
            var site = GlobalInst.Config.ReadSetting("PtSiteUrl");
            // An unset setting reads back as an empty string, so this is the check for a missing
            // address.
            if (site == "")
            {
                throw new Exception("PartsTrader address (PtSiteUrl) is not set");
            }

            var request = new HttpParams
            {
                Url = site.TrimEnd('/') + "/api/auth/signin",
                Data = new JObject { { "username", userName }, { "password", password } }.ToString()
            };
            var response = await NetworkToolsAsync.HttpRequestEx(request);
            return response.RespCode == 200;
        }
    }
}
