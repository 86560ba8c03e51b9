/*
 * Sets up the shared GlobalInst services with a configuration object, a UI system and the
 * application identity, then points visual logging at the console. StartLicenseModule builds a
 * license configuration from those globals and runs a request-then-update pass before creating a
 * periodic checker. Init must run first, because StartLicenseModule reads GlobalInst.Pathes and
 * GlobalInst.Config.
 */
using CoreLibrary;

namespace DorneRen.Common
{
    public class InitTools
    {
        public static void Init()
        {
            GlobalInst.Init(new CoreLibrary.Config.ImporterConfig(), new CoreLibraryUi.CommonSystem(), "DorneRen", "Importer", 231);
            GlobalInst.VisualLogger = new ConsoleLogger();
        }

        public static void StartLicenseModule()
        {
            var config = new CoreLibrary.LicenseModules.LicenseConfig
            {
                AppFolder = GlobalInst.Pathes.GetAppFolder(),
                AppName = "Importer",
                AppVersion = 231,
                AccModifier = GlobalInst.Config,
                Logger = new CoreLibrary.Log.RemoteLog(),
                WaitForm = new CoreLibraryUi.LicenseModules.WaitFormImpl(),
                GetInfoForm = new CoreLibraryUi.LicenseModules.GetInfoFormImpl(),
                MessageShow = new CoreLibraryUi.LicenseModules.MessageShowImpl()
            };
            // The response from the request is handed straight to the update call, so the two
            // calls must stay in this order.
            var response = CoreLibrary.LicenseModules.LicenseUpdate.GuiRequest(config);
            CoreLibrary.LicenseModules.LicenseUpdate.GuiDoUpdate(response, config);

            var checker = new CoreLibrary.LicenseModules.PeriodicChecker(config);
        }
        
    }
    
}
