/*
 * Signs in to the ORM web site with a login form and keeps the session in a CookieContainer
 * supplied by the caller. HandleAuth requests the repairer work list page. It logs in through
 * DoLoginAuth only when that page shows the login-required sentence, and then requests the page
 * again. IsLoginResponseOk makes each of these decisions from the response body alone. CheckAuth
 * runs the same path with a fresh cookie jar and turns any failure into false.
 */
using System;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace CoreLibrary.Orm
{
    public class OrmAuth
    {
        public const string UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:31.0) Gecko/20130401 Firefox/31.0";
        public static string WorkListUrl => OrmSite.Url + "/orm/ormweb/repairer/worklist.do";

        /// <summary>
        /// Returns the work list page body. Every request must use the same cookies so that the
        /// session set by the login form is sent with the second GET. Only empty strings are
        /// rejected up front; null credentials go on to DoLoginAuth, which sends them as empty
        /// values.
        /// </summary>
        public static async Task<string> HandleAuth(string userName, string password, CookieContainer cookies)
        {
            var httpResp = await NetworkToolsAsync.HttpGet(WorkListUrl, cookies);

            if (!IsLoginResponseOk(httpResp.Body))
            {
                if (userName == "" || password == "")
                {
                    throw new InvalidCredentialException("ORM username and password are not set!");
                }

                var loginOk = await DoLoginAuth(userName, password, cookies);
                if (!loginOk)
                {
                    throw new InvalidCredentialException("Invalid ORM user name or password");
                }

                httpResp = await NetworkToolsAsync.HttpGet(WorkListUrl, cookies);

                if (!IsLoginResponseOk(httpResp.Body))
                {
                    throw new Exception("Unusual login issue: " + httpResp.Body);
                }
            }

            return httpResp.Body;
        }

        /// <summary>
        /// Any exception, including a network failure, gives false, so false does not always mean
        /// the credentials are wrong.
        /// </summary>
        public static async Task<bool> CheckAuth(string userName, string password)
        {
            try
            {
                var cookies = new CookieContainer();
                await HandleAuth(userName, password, cookies);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        static async Task<bool> DoLoginAuth(string userName, string password, CookieContainer cookies)
        {
            var data = "username=" + Uri.EscapeDataString(userName ?? "") + "&PASSWORD=" + Uri.EscapeDataString(password ?? "") + "&login-form-type=pwd";

            var httpParams = new HttpParams
            {
                Url = OrmSite.Url + "/pkmslogin.form",
                Cookie = cookies,
                Data = data,
                IsJson = false,
                UserAgent = UserAgent,
                UseTls = true
            };

            var httpResp = await NetworkToolsAsync.HttpRequestEx(httpParams);

            return IsLoginResponseOk(httpResp.Body);
        }

        static bool IsLoginResponseOk(string response)
        {
            if (response == null)
                return false;

            return !response.Contains("The resource you are trying to access requires you to login.");
        }
    }
}
