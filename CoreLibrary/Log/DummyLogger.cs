/*
 * Satisfies ILogger with four logging methods that do nothing, so it fits where a logger is
 * required but no output is wanted.
 */
using System;
using CoreLibrary;
using CoreLibrary.Log;

namespace CoreLibrary.Log
{
    public class DummyLogger : ILogger
    {
        public string AppFolder { get; set; }

        public void LogInfo(string msg, bool fileLog = true)
        {
        }

        public void LogError(string msg, bool fileLog = true)
        {
        }

        public void LogException(Exception ex, bool fileLog = true, string source = "")
        {
        }

        public void LogMsg(string msg, bool fileLog = true, LogLevel level = LogLevel.Error)
        {
        }
    }
}
