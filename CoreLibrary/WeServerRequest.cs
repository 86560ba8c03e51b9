/*
 * Builds each URL as the ServerUrl setting plus a path, then runs the async network call and
 * blocks until it returns. An unset ServerUrl throws before any request is sent.
 */
using System;
using System.Threading.Tasks;

namespace CoreLibrary
{
    /// <summary>
    /// Requests to the company server, whose address is the ServerUrl setting.
    /// </summary>
    public static class WeServerRequest
    {
        public const string OldApiPath = "api";

        public static string HttpPostJson(string method, string json)
        {
            // Task.Run starts the call on the thread pool, so waiting on Result does not need the
            // caller's thread to finish it.
            return Task.Run(() => NetworkToolsAsync.HttpPostJson(GetUrl(method), json)).Result;
        }

        public static string HttpGet(string path)
        {
            return Task.Run(() => NetworkToolsAsync.HttpGet(GetUrl(path))).Result.Body;
        }

        public static string HttpPostJsonOld(string json)
        {
            return HttpPostJson(OldApiPath, json);
        }

        private static string GetUrl(string path)
        {
            var server = GlobalInst.Config.ReadSetting("ServerUrl");
            if (server == "")
            {
                throw new Exception("ServerUrl is not set");
            }

            return server.TrimEnd('/') + "/" + path;
        }
    }
}
