/*
 * Exercises the CoreLibrary pieces the importer rests on: INI-backed settings, the file and remote
 * loggers, the NetworkToolsAsync HTTP helpers, the JSON error checks, the licence request and the
 * XML setting-node helpers. Every fact first runs TestEnv.InitImporter. Facts that need a server
 * open a CompanyServer or an HttpListener in a using block. The HTTP helpers are checked against
 * Echo, which mirrors each request back as text, so one string assertion covers method, path,
 * content type, cookie and body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using CoreLibrary;
using CoreLibrary.Config;
using CoreLibrary.LicenseModules;
using Xunit;

namespace DorneRen.Tests
{
    public class CoreLibraryTests
    {
        public CoreLibraryTests()
        {
            TestEnv.InitImporter();
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            GlobalInst.Config.WriteSetting("QuotimFolder", "/tmp/quotim");
            GlobalInst.Config.WriteSetting("MiscImportEnabled", "True");
            GlobalInst.Config.WriteSetting("QuotimFolder", "/tmp/quotim2");
            GlobalInst.Config.SetAccountCode("ACC1");

            // A new ImporterConfig rereads Importer.ini, which acts as a restart. The second
            // QuotimFolder write must replace the first, as the single-line check on the file
            // below confirms.
            var restarted = new ImporterConfig();
            Assert.Equal("/tmp/quotim2", restarted.ReadSetting("QuotimFolder"));
            Assert.True(restarted.ReadBoolSetting("MiscImportEnabled"));
            // Keys never written read as false or as an empty string, and an explicit default
            // comes back unchanged.
            Assert.False(restarted.ReadBoolSetting("AqImportEnabled"));
            Assert.Equal("", restarted.ReadSetting("AqRootFolder"));
            Assert.Equal("0", restarted.ReadSetting("MiscSaveType", "0"));
            Assert.Equal("ACC1", restarted.GetAccountCode());
            Assert.Single(File.ReadAllLines(Path.Combine(GlobalInst.Pathes.GetAppFolder(), "Importer.ini")), l => l.StartsWith("QuotimFolder="));
        }

        [Fact]
        public void LoggerAndRemoteLogWriteTheFileAndTheServer()
        {
            using (var server = CompanyServer.Start())
            {
                GlobalInst.Logger.LogMsg("file only");
                GlobalInst.RemoteLog.LogMsg("to the server");

                // The log path is the app folder's Logs directory, then today's date in MM.dd.yy
                // form, then the file name.
                var logFile = Path.Combine(GlobalInst.Pathes.GetAppFolder(), "Logs", DateTime.Now.ToString("MM.dd.yy"), "DorneRen.log");
                // The remote message arrives at the server without the fact waiting on it, so the
                // fact polls until a "logs" entry has been recorded.
                TestEnv.WaitFor(() => server.State()["logs"] != null);
                var sent = server.State()["logs"][0];
                Assert.Equal("AddMessages", (string)sent["request"]);
                Assert.Equal("to the server", (string)sent["data"][0]["body"]);
                Assert.Equal("Importer", (string)sent["modelName"]);
                var lines = File.ReadAllLines(logFile);
                // The remote message is expected in the same log file as the file-only one.
                Assert.Contains(lines, l => l.EndsWith(": file only"));
                Assert.Contains(lines, l => l.EndsWith(": to the server"));
            }
        }

        [Fact]
        public void HttpHelpersTalkToALocalServer()
        {
            var port = TestEnv.FreePort();
            var url = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var serving = new Thread(() => Echo(listener)) { IsBackground = true };
                serving.Start();

                var cookies = new CookieContainer();
                // The first request carries no cookie, so "cookie=" is empty; the double space
                // comes from the empty content type. The reply's Set-Cookie puts session=s1 into
                // the container.
                var get = NetworkToolsAsync.HttpGet(url + "get", cookies).Result;
                Assert.Equal(200, get.RespCode);
                Assert.Equal("GET /get  cookie=", get.Body);
                Assert.Equal("s1", cookies.GetCookies(new Uri(url))["session"].Value);

                // DictionaryToUrl form-encodes keys and values: "a b" becomes "a+b" and "1&2"
                // becomes "1%262". The reused container now sends s1.
                var post = NetworkToolsAsync.HttpPost(url + "form", NetworkToolsAsync.DictionaryToUrl(new Dictionary<string, string> { { "a b", "1&2" } }), cookies).Result;
                Assert.Equal("POST /form application/x-www-form-urlencoded cookie=s1 a+b=1%262", post.Body);

                Assert.Equal("POST /json application/json cookie= {\"x\":1}", NetworkToolsAsync.HttpPostJson(url + "json", "{\"x\":1}").Result);

                // A 500 reply comes back as a result holding its code and body, not as a faulted
                // task.
                var error = NetworkToolsAsync.HttpRequestEx(new HttpParams { Url = url + "fail", MethodHttp = HttpMethod.Get }).Result;
                Assert.Equal(500, error.RespCode);
                Assert.Equal("failed on purpose", error.Body);

                var stream = NetworkToolsAsync.DownloadStream(url + "file", cookies).Result;
                Assert.Equal("GET /file  cookie=s1", Encoding.UTF8.GetString(stream.ToArray()));

                var path = Path.Combine(TestEnv.NewTempDir(), "file.txt");
                // DownloadFile is given no cookie container, so the echoed request shows an empty
                // cookie.
                NetworkToolsAsync.DownloadFile(url + "file", path).Wait();
                Assert.Equal("GET /file  cookie=", File.ReadAllText(path));
                listener.Stop();
            }
        }

        /// <summary>
        /// Serves requests until the listener stops. GetContext then throws and the method returns,
        /// which ends the background thread. Every reply, the 500 one included, sets session=s1.
        /// </summary>
        private static void Echo(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var req = context.Request;
                var body = new StreamReader(req.InputStream).ReadToEnd();
                var cookie = req.Cookies["session"];
                // The reply text is the method, path, content type and cookie value, plus the body
                // when there is one, each separated by a single space.
                var text = req.HttpMethod + " " + req.Url.AbsolutePath + " " + (req.ContentType ?? "") + " cookie=" + (cookie == null ? "" : cookie.Value) + (body == "" ? "" : " " + body);
                if (req.Url.AbsolutePath == "/fail")
                {
                    context.Response.StatusCode = 500;
                    text = "failed on purpose";
                }
                context.Response.AppendHeader("Set-Cookie", "session=s1; Path=/");
                var data = Encoding.UTF8.GetBytes(text);
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        [Fact]
        public void CheckJsonRaisesTheServersErrorAndRejectsOtherBodies()
        {
            // Well-formed object and array bodies pass silently. An "error" property is raised as
            // an Exception carrying its text. A body that is not JSON, or is JSON of the wrong
            // shape, is also rejected.
            CommonTools.CheckJson("{\"result\":\"ok\"}");
            CommonTools.CheckJsonArray("[{\"Id\":1}]");
            Assert.Equal("Account not found", Assert.Throws<Exception>(() => CommonTools.CheckJson("{\"error\":\"Account not found\"}")).Message);
            Assert.Equal("Account not found", Assert.Throws<Exception>(() => CommonTools.CheckJsonArray("{\"error\":\"Account not found\"}")).Message);
            Assert.Throws<Exception>(() => CommonTools.CheckJson("<html>Bad gateway</html>"));
            Assert.Throws<Exception>(() => CommonTools.CheckJson("[1]"));
            Assert.Throws<Exception>(() => CommonTools.CheckJsonArray("{\"Id\":1}"));
        }

        [Fact]
        public void LicenceRequestIsRefusedWithTheServersText()
        {
            using (CompanyServer.Start())
            {
                // The server's refusal text must reach the exception that ServerRequest throws.
                var config = new LicenseConfig { AppName = "Importer", AppVersion = 231, AccModifier = GlobalInst.Config };
                var error = Assert.Throws<Exception>(() => LicenseUpdate.ServerRequest("ACC1", config));
                Assert.Contains("Licence refused", error.Message);
            }
        }

        /// <summary>
        /// Exposes the protected static node helpers of XmlConfig, fixed to the
        /// /configuration/settings path, so the fact can call them directly.
        /// </summary>
        private class TestXmlConfig : XmlConfig
        {
            public static string Read(string path, string name) { return ReadSettingNode(path, "/configuration/settings", name); }
            public static void Write(string path, string name, string value) { WriteSettingNode(path, "/configuration/settings", name, value); }
        }

        [Fact]
        public void XmlConfigReadsAndWritesSettingNodes()
        {
            var path = Path.Combine(TestEnv.NewTempDir(), "app.config");
            File.WriteAllText(path, "<configuration><settings><setting name=\"A\" serializeAs=\"String\"><value>1</value></setting></settings></configuration>");

            Assert.Equal("1", TestXmlConfig.Read(path, "A"));
            // Reading a name that has no setting node gives null. Writing such a name creates the
            // node, as the later reads of B show.
            Assert.Null(TestXmlConfig.Read(path, "B"));
            TestXmlConfig.Write(path, "A", "2");
            TestXmlConfig.Write(path, "B", "3");
            Assert.Equal("2", TestXmlConfig.Read(path, "A"));
            Assert.Equal("3", TestXmlConfig.Read(path, "B"));
        }
    }
}
