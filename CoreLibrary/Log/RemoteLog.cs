/*
 * Sends each log message to the server's receive-logs endpoint on a thread of its own and, when
 * fileLog is set, also writes it through GlobalInst.Logger. AppVersion, AppName and AccountCode
 * are stamped into every request, so they should be set before logging. Until then the version is
 * -1 and the account is "undefined".
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace CoreLibrary.Log
{
    /// <summary>
    ///     Работа с Логами на сервере.
    /// </summary>
    public class RemoteLog : ILogger
    {
        // work with logs on the server
        public int AppVersion { get; set; }
        public string AppName { get; set; }
        public string AccountCode { get; set; }

        public RemoteLog()
        {
            AppVersion = -1;
            AccountCode = "undefined";
        }

        public void LogInfo(string msg, bool fileLog = true)
        {
            LogMsg(msg, fileLog, LogLevel.Info);
        }

        public void LogError(string msg, bool fileLog = true)
        {
            LogMsg(msg, fileLog, LogLevel.Error);
        }

        public void LogException(Exception ex, bool fileLog = true, string source = "")
        {
            LogMsg(ex.ToString(), fileLog, LogLevel.Error);
        }

        public void LogMsg(string msg, bool fileLog = true, LogLevel level = LogLevel.Error)
        {
            if (fileLog)
            {
                GlobalInst.Logger.LogMsg(msg);
            }

            // Send in a separate thread so the caller doesn't wait
            var remoteThread = new Thread(() => RemoteSend(msg, level));
            // Each message gets its own thread, so sends can reach the server in any order.
            remoteThread.Start();
        }

        private void RemoteSend(string msg, LogLevel level)
        {
            try
            {
                // Day-month-year order, unlike the local log's year-month-day. The same stamp
                // fills both the message date and lastDate.
                var curTime = string.Format("{0:dd-MM-yyyy HH:mm:ss}", DateTime.Now);
                var temp = new JObject
                {
                    new JProperty("body", msg),
                    new JProperty("date", curTime),
                    new JProperty("logLevel", level.ToFriendlyString())
                };
                var messagesArray = new JArray { temp };
                var jsonData = new JObject
                {
                    new JProperty("request", "AddMessages"),
                    new JProperty("data", messagesArray),
                    new JProperty("appVersion", AppVersion),
                    new JProperty("lastDate", curTime),
                    new JProperty("serial", GlobalInst.SystemCalls.GetUniqueId(AppName)),
                    new JProperty("accountId", AccountCode),
                    new JProperty("modelName", AppName),
                    new JProperty("deviceOS", "Windows"),
                    new JProperty("osVersion", Environment.OSVersion.ToString())
                };

                WeServerRequest.HttpPostJson("receive-logs", jsonData.ToString());
            }
            catch (Exception exc)
            {
                // Send failures go only to the local logger, never back through RemoteLog, so a
                // failing server cannot start another remote send.
                GlobalInst.Logger.LogException(exc);
            }
        }
    }
}
