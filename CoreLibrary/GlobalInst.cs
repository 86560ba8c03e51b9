/*
 * Holds the instances the rest of the code shares through static fields. Both loggers start as
 * DummyLogger so that logging works before Init runs. Config and SystemCalls stay null until Init
 * sets them.
 */
namespace CoreLibrary
{
    using CoreLibrary.Config;
    using CoreLibrary.Log;

    /// <summary>
    /// The application-wide instances: paths, settings, system calls and logs.
    /// </summary>
    public static class GlobalInst
    {
        public static Pathes Pathes = new Pathes();

        public static ImporterConfig Config;

        public static ISystemCalls SystemCalls;

        public static ILogger Logger = new DummyLogger();

        public static RemoteLog RemoteLog = new RemoteLog();

        public static ILogger VisualLogger = new DummyLogger();

        public static void Init(ImporterConfig config, ISystemCalls systemCalls, string appName, string serverName, int appVersion)
        {
            Pathes.AppFolder = appName;
            Config = config;
            SystemCalls = systemCalls;
            Logger = new Logger { AppFolder = appName };
            // The account code is read from the given settings once, at Init time.
            RemoteLog = new RemoteLog { AppName = serverName, AppVersion = appVersion, AccountCode = config.GetAccountCode() };
        }
    }
}
