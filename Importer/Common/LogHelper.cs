/*
 * Sends messages either to the file log alone, through GlobalInst.Logger, or to the console as
 * well as the visible log. ConsoleLogger puts the console path behind ILogger.
 */
using System;
using CoreLibrary;
using CoreLibrary.Log;

namespace DorneRen.Common
{
    /// <summary> The file log, and the console as the Importer's visible log </summary>
    public static class LogHelper
    {
        public static void LogVisual(string msg)
        {
            LogVisual(msg, LogLevel.Info, true);
        }

        /// <summary>
        /// The console always gets the message; fileLog only decides whether the file log also gets
        /// it, at the given level.
        /// </summary>
        public static void LogVisual(string msg, LogLevel level, bool fileLog)
        {
            Console.WriteLine(msg);
            if (fileLog)
            {
                GlobalInst.Logger.LogMsg(msg, true, level);
            }
        }

        /// <summary>
        /// Info, Warn and ErrorFormat write to the file log only, never to the console.
        /// </summary>
        public static void Info(string msg)
        {
            GlobalInst.Logger.LogMsg(msg, true, LogLevel.Info);
        }

        /// <summary>
        /// The format goes through string.Format, so any literal braces in it must be doubled.
        /// </summary>
        public static void InfoFormat(string format, params object[] args)
        {
            Info(string.Format(format, args));
        }

        public static void Warn(string msg)
        {
            GlobalInst.Logger.LogMsg(msg, true, LogLevel.Warning);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            GlobalInst.Logger.LogMsg(string.Format(format, args), true, LogLevel.Error);
        }
    }

    /// <summary> The Importer's visible log: each message to the console, and to the file log where fileLog is true </summary>
    public class ConsoleLogger : ILogger
    {
        public void LogInfo(string msg, bool fileLog = true)
        {
            LogHelper.LogVisual(msg, LogLevel.Info, fileLog);
        }

        public void LogError(string msg, bool fileLog = true)
        {
            LogHelper.LogVisual(msg, LogLevel.Error, fileLog);
        }

        public void LogException(Exception ex, bool fileLog = true, string source = "")
        {
            // The exception is turned into text with Logger.TransformException and its source,
            // then logged as an error.
            LogHelper.LogVisual(Logger.TransformException(ex, source), LogLevel.Error, fileLog);
        }

        public void LogMsg(string msg, bool fileLog = true, LogLevel level = LogLevel.Error)
        {
            LogHelper.LogVisual(msg, level, fileLog);
        }
    }
}
