/*
 * Logging calls where fileLog chooses whether a message also goes to the file log, as
 * ConsoleLogger shows.
 */
using System;

namespace CoreLibrary.Log
{
    public interface ILogger
    {
        void LogInfo(string msg, bool fileLog = true);

        void LogError(string msg, bool fileLog = true);

        void LogException(Exception ex, bool fileLog = true, string source = "");

        void LogMsg(string msg, bool fileLog = true, LogLevel level = LogLevel.Error);
    }
}
