/*
 * Tests get a fresh config folder, a free loopback port and paths found by walking up to the
 * folder holding stubs. StubServer runs a python3 script from stubs on that port and waits for its
 * first output line. CompanyServer also saves its Url as the ServerUrl setting and reads the
 * script's state.json. Tests run one at a time, since InitImporter changes a process-wide
 * environment variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CoreLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorneRen.Tests
{
    /// <summary> A fresh app folder (under a temporary XDG_CONFIG_HOME) and the Importer's own Init </summary>
    public static class TestEnv
    {
        public static string NewTempDir()
        {
            // The GUID in N format gives each call its own folder name.
            var dir = Path.Combine(Path.GetTempPath(), "dorneren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void InitImporter()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewTempDir());
            DorneRen.Common.InitTools.Init();
        }

        public static int FreePort()
        {
            // Port 0 makes the OS pick an unused port, which is released before returning so the
            // stub process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string RepoFile(string relative)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a folder contains stubs; TrimEnd('/') matters
            // because GetDirectoryName of "/a/b/" is "/a/b", the same folder.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, relative);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times every 100 ms, about ten seconds, then asserts once more so a
            // timeout fails the test.
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }
    }

    /// <summary> A stand-in server from stubs/ run as its own process on 127.0.0.1 </summary>
    public class StubServer : IDisposable
    {
        private readonly Process _process;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        public StubServer(string script, string args)
        {
            Port = TestEnv.FreePort();
            _process = Process.Start(new ProcessStartInfo("python3", TestEnv.RepoFile("stubs/" + script) + " --port " + Port + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the script prints a line, so tests don't connect before it listens.
            _process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    /// <summary> The company server's stand-in on its own data folder, with ServerUrl pointing at it </summary>
    public class CompanyServer : StubServer
    {
        public string DataDir { get; private set; }

        public CompanyServer(string dataDir) : base("company_server.py", "--data " + dataDir)
        {
            DataDir = dataDir;
            GlobalInst.Config.WriteSetting("ServerUrl", Url);
        }

        public static CompanyServer Start()
        {
            return new CompanyServer(TestEnv.NewTempDir());
        }

        public Newtonsoft.Json.Linq.JObject State()
        {
            var path = Path.Combine(DataDir, "state.json");
            // A missing state.json gives an empty object instead of an exception.
            return File.Exists(path) ? Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path)) : new Newtonsoft.Json.Linq.JObject();
        }
    }
}
