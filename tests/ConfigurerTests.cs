/*
 * Checks two sides of the configuration window against the shared settings. The sign-in check
 * accepts only the credentials the StubServer was started with. Every control name the window
 * saves must be a TextBox, PasswordBox or CheckBox in its XAML, and also a key that a fresh
 * ImporterConfig can read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CoreLibrary;
using CoreLibrary.Config;
using Configurer.Upload;
using Xunit;

namespace DorneRen.Tests
{
    public class ConfigurerTests
    {
        public ConfigurerTests()
        {
            TestEnv.InitImporter();
        }

        [Fact]
        public void PartsTraderSignInIsAcceptedOrRefused()
        {
            using (var server = new StubServer("partstrader_server.py", "--user shop1 --password pw"))
            {
                GlobalInst.Config.WriteSetting("PtSiteUrl", server.Url);
                Assert.True(PartsTraderAuth.CheckAuth("shop1", "pw").Result);
                Assert.False(PartsTraderAuth.CheckAuth("shop1", "bad").Result);
                Assert.False(PartsTraderAuth.CheckAuth("", "").Result);
            }
            // An empty PtSiteUrl makes CheckAuth fault. Reading Result wraps that fault in an
            // AggregateException, so the message naming the setting is found on InnerException.
            GlobalInst.Config.WriteSetting("PtSiteUrl", "");
            Assert.Contains("PtSiteUrl", Assert.Throws<AggregateException>(() => PartsTraderAuth.CheckAuth("shop1", "pw").Result).InnerException.Message);
        }

        [Fact]
        public void EverySavedControlIsASettingTheImporterReads()
        {
            var window = File.ReadAllText(TestEnv.RepoFile("Configurer/ConfigWindow.xaml"));
            var code = File.ReadAllText(TestEnv.RepoFile("Configurer/ConfigWindow.xaml.cs"));
            // The regex captures the body of the first "new Control[] { ... }" initializer in the
            // code-behind, so the list follows whatever that array holds; each name is trimmed
            // after splitting on commas.
            var saved = Regex.Match(code, @"new Control\[\] \{([^}]*)\}").Groups[1].Value.Split(',').Select(s => s.Trim()).ToList();
            var ini = GlobalInst.Config.GetIni();
            foreach (var name in saved)
            {
                Assert.Matches("<(TextBox|PasswordBox|CheckBox) x:Name=\"" + name + "\"", window);
                ini.Write(GlobalInst.Config.Section, name, name + "-value");
            }

            var importer = new ImporterConfig();
            Assert.All(saved, name => Assert.Equal(name + "-value", importer.ReadSetting(name)));
            Assert.Contains("MiscRootFolder", saved);
            Assert.Contains("OrmPassword", saved);
        }
    }
}
