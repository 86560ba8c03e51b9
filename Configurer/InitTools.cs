/*
 * Chooses application and server names according to whether the entry assembly's location marks it
 * as a service. Records that mode on the global paths, then initializes the shared global instance
 * with those names.
 */
using System.Reflection;
using CoreLibraryUi;

namespace Configurer
{
    public class InitTools
    {
        public static void Init()
        {
            var isService = CoreLibrary.GlobalInst.Pathes.CheckIsService(Assembly.GetEntryAssembly().Location);
            string appName = isService ? "WeImporterService" : "DorneRen";
            string serverName = isService ? "ImporterService" : "Importer";
            CoreLibrary.GlobalInst.Pathes.IsService = isService;
            CoreLibrary.GlobalInst.Init(new CoreLibrary.Config.ImporterConfig(), new CommonSystem(), appName, serverName, 100);
        }
    }
}
