/*
 * Appends timestamped lines to a per-day log file under the application folder. Every public
 * method funnels into LogMsgInternal, which writes the line the same way for any level and
 * discards any I/O error.
 */
using System;

namespace CoreLibrary.Log
{
    public class Logger: ILogger
    {
        public string AppFolder { get; set; }

        public Logger()
        {
            AppFolder = "undefined";
        }

        public void LogInfo(string msg, bool fileLog = true)
        {
            LogMsg(msg, true, LogLevel.Error);
        }

        public void LogError(string msg, bool fileLog = true)
        {
            LogMsg(msg, true, LogLevel.Error);
        }

        public void LogException(Exception ex, bool fileLog = true, string source = "")
        {
            // source is put in front of the text here rather than passed to TransformException, so
            // it appears without the "; Source:" label.
            LogMsg(source + TransformException(ex), true, LogLevel.Error);
        }

        public void LogMsg(string msg, bool fileLog = true, LogLevel level = LogLevel.Error)
        {
            LogMsgInternal(msg);
        }

        private void LogMsgInternal(string msg)
        {
            try
            {
                var pathFile = string.Format("{0:MM.dd.yy}", DateTime.Now);
                // The path is the folder GlobalInst.Pathes resolves for AppFolder, then Logs, then
                // a folder named month.day.two-digit-year, then AppFolder.log. With the default
                // AppFolder, the file is undefined.log.
                var path = System.IO.Path.Combine(GlobalInst.Pathes.GetAppFolder(AppFolder), "Logs", pathFile);
                System.IO.Directory.CreateDirectory(path);
                path = System.IO.Path.Combine(path, AppFolder + ".log");

                var dataToWrite = new System.Collections.Generic.List<string>(1);
                msg = get_cur_date() + ": " + msg;
                dataToWrite.Add(msg);
                list_to_file(path, dataToWrite, System.IO.FileMode.Append);
            }
            catch
            {
            }
        }

        public static string get_cur_date()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);
        }

        /// <summary>
        /// Uses Message and falls back to the full ToString only when Message is empty. A non-empty
        /// source is appended after the text.
        /// </summary>
        public static string TransformException(Exception ex, string source = "")
        {
            var text = ex.Message == "" ? ex.ToString() : ex.Message;
            if (!String.IsNullOrEmpty(source))
            {
                text += "; Source: " + source;
            }
            return text;
        }

        private static void list_to_file(string filename, System.Collections.Generic.List<string> input, System.IO.FileMode fileMode)
        {
            list_to_file(filename, input, fileMode, System.Text.Encoding.UTF8);
        }

        private static void list_to_file(string filename, System.Collections.Generic.List<string> input, System.IO.FileMode fileMode, System.Text.Encoding encoding)
        {
            if (input == null)
                return;
            // Append creates a missing file and writes at its end. The using blocks flush and
            // release the file on every call.
            using (var fileStream = new System.IO.FileStream(filename, fileMode, System.IO.FileAccess.Write))
            using (var writer = new System.IO.StreamWriter(fileStream, encoding))
            {
                foreach (var line in input)
                    writer.WriteLine(line);
            }
        }
    }
}
