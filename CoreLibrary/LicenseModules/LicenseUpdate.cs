/*
 * Asks the license server for the account's license status and, when the reply says an update is
 * due, downloads a setup program, starts it and ends the current process. ServerRequest and
 * DoUpdate use no UI, so a background checker can call them. GuiRequest and GuiDoUpdate wrap them
 * with a wait form, an account-code prompt and message boxes. A request comes first, and its
 * LicenseResponse is then passed to one of the update methods.
 */
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreLibrary.LicenseModules
{
    public class LicenseUpdate
    {
        /// <summary>
        /// Builds a JSON body with the account code, app name and version, and lets AppGuard add
        /// device fields to the same object before it is serialized. It posts the body to
        /// license-update and runs CheckJson on the raw reply before deserializing it.
        /// </summary>
        public static LicenseResponse ServerRequest(string accCode, LicenseConfig config)
        {
            // No GUI or WaitForm
            var toServer = new JObject
            {
                new JProperty("accountCode", accCode),
                new JProperty("appName", config.AppName),
                new JProperty("appVersion", config.AppVersion)
            };

            AppGuard.AddDeviceInfo(toServer, accCode, config.AppName, config.AppVersion.ToString());

            var response = WeServerRequest.HttpPostJson("license-update", toServer.ToString());

            CommonTools.CheckJson(response);
            return JsonConvert.DeserializeObject<LicenseResponse>(response);
        }

        /// <summary>
        /// When an update is due, the download blocks through Wait, so a failed download surfaces
        /// as an AggregateException and the installer is never started.
        /// </summary>
        public static void DoUpdate(LicenseResponse licResponse, LicenseConfig config)
        {
            // Update available?
            if (!licResponse.ShouldUpdate)
                return;

            // download update file
            if (!Directory.Exists(config.AppFolder))
                Directory.CreateDirectory(config.AppFolder);
            var updatePath = Path.Combine(config.AppFolder, "UpdateSetup.exe");
            // File.Delete does nothing when the file is absent, so the first run also gets past
            // this step.
            File.Delete(updatePath);
            NetworkToolsAsync.DownloadFile(licResponse.UpdateUrl, updatePath, null).Wait();

            // run setup and stop the app
            config.Logger.LogMsg("UpdateModule: Trying to run installer..", true, Log.LogLevel.Error);
            var startInfo = new ProcessStartInfo
            {
                FileName = updatePath,
                Arguments = string.Format("/S")
            };
            // Exit follows Start without waiting for the installer, so a caller never gets control
            // back once an update has been launched.
            Process.Start(startInfo);
            Environment.Exit(0);
        }

        // ==========================================
        // Gui conventions methods (UnblockingWait, Message show and exceptions)
        // ==========================================
        public static LicenseResponse GuiRequest(LicenseConfig config)
        {
            // Any failure here ends the process. An "Account not found" message clears the stored
            // code and starts a fresh copy of this executable so the code is asked for again. Any
            // other error is logged and shown first.
            try
            {
                config.WaitForm.UnblockingWait("Checking for updates...");

                var accCode = CheckGetAccountCode(config);

                var licResponse = ServerRequest(accCode, config);

                config.WaitForm.Close();
                return licResponse;
            }
            catch (Exception exc)
            {
                if (exc.Message.Contains("Account not found"))
                {
                    config.AccModifier.SetAccountCode("");
                    Process.Start(Process.GetCurrentProcess().MainModule.FileName); //restart
                }
                else
                {
                    // Пускай сам закроет формочку и скажет ошибку. На всяк случай...
                    config.WaitForm.Close();
                    config.Logger.LogMsg("License. Exception: " + exc, true, Log.LogLevel.Error);
                    config.MessageShow.ShowMessage("Exception", exc.Message);
                }
                Environment.Exit(0);
                return null;
            }
        }

        /// <summary>
        /// Качает setup
        /// ДА показывает WaitForm
        /// </summary>
        public static void GuiDoUpdate(LicenseResponse licResponse, LicenseConfig config)
        {
            // ShouldUpdate is checked before the wait form appears. DoUpdate either exits or
            // throws, so this method returns normally only when nothing was due.
            if (!licResponse.ShouldUpdate)
                return;

            // download update file
            try
            {
                config.Logger.LogMsg("UpdateModule: Trying to update application...", true, Log.LogLevel.Error);
                config.WaitForm.UnblockingWait("Downloading setup file...");
                DoUpdate(licResponse, config);
            }
            catch (Exception exc)
            {
                config.Logger.LogMsg("Can't download setup file! Exception: " + exc, true, Log.LogLevel.Error);

                // пробрасываем его (без MessageShow),
                // чтобы логика касающаяся exit была в верхнем контроллере
                throw;
            }
        }

        /// <summary>
        /// Prompts for an account code only when the stored one is null or empty, closing the wait
        /// form before the prompt. A cancelled prompt throws, which GuiRequest turns into a logged
        /// error and an exit.
        /// </summary>
        private static string CheckGetAccountCode(LicenseConfig config)
        {
            if (String.IsNullOrEmpty(config.AccModifier.GetAccountCode()))
            {
                config.WaitForm.Close();
                string newAccCode;
                if(!config.GetInfoForm.GetInfo(out newAccCode))
                {
                    throw new Exception("Can't get account code!");
                }
                config.AccModifier.SetAccountCode(newAccCode);
            }
            return config.AccModifier.GetAccountCode();
        }
    }
}
