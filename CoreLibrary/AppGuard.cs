using Newtonsoft.Json.Linq;

namespace CoreLibrary
{
    public static class AppGuard
    {
        /// <summary>
        /// Adds this machine's identity and the app's name and version to a server request.
        /// </summary>
        public static void AddDeviceInfo(JObject json, string accCode, string appName, string appVersion)
        {
            // Overwrites any keys of these names already in json, so values set earlier by the
            // caller are replaced.
            json["accountCode"] = accCode;
            json["appName"] = appName;
            json["appVersion"] = appVersion;
            // appName is the salt here, the same way RemoteLog builds its serial.
            json["serial"] = GlobalInst.SystemCalls.GetUniqueId(appName);
            json["userName"] = GlobalInst.SystemCalls.GetCurrentUser();
        }
    }
}
