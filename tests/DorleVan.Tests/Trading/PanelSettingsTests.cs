/*
 * Checks that order-panel presets are stored per symbol and status and read back, that a damaged
 * preset file is replaced by the defaults, and that the plugin scan reads each plugin folder and
 * skips incomplete ones. Every test runs inside its own temporary root, because xUnit builds a new
 * instance per test. The constructor points both the config folder and the startup path at that
 * root, and Dispose removes it.
 */
using System;
using System.IO;
using DorleVan;
using Xunit;

namespace DorleVan.Tests.Trading
{
    /// <summary>The order panel's presets (ConfigSave / ConfigParsing) and its plugin scan.</summary>
    public class PanelSettingsTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dorlevan-panel-" + Guid.NewGuid().ToString("N"));

        public PanelSettingsTests()
        {
            Directory.CreateDirectory(_root);
            // Redirecting this keeps the preset files under _root, so tests never see each other's
            // presets.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _root); // the roaming folder on Linux
            // The plugin scan looks under this path, so test plugins stay inside _root too.
            System.Windows.Forms.Application.StartupPath = Path.Combine(_root, "app");
        }

        /// <summary>
        /// A recursive delete removes every preset and plugin file the test wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void PresetsAreSavedPerSymbolAndStatusAndReadBack()
        {
            // First open: the defaults are written and returned.
            Config first = new ConfigParsing().Parse("EURUSD", "Live");
            // Defaults come back as strings exactly as stored, such as "0,1" with a comma.
            Assert.Equal("0,1", first.Buy_Lot);
            Assert.Equal("300", first.BuyStop_Range);

            first.Buy_Lot = "0,7";
            first.SellLimit_Range = "150";
            new ConfigSave().Save("EURUSD", "Live", first);
            // A fresh parser has to read the file, which shows that the saved values reached disk.
            Config again = new ConfigParsing().Parse("EURUSD", "Live");
            Assert.Equal("0,7", again.Buy_Lot);
            Assert.Equal("150", again.SellLimit_Range);
            // Another status of the same symbol keeps its own presets.
            Assert.Equal("0,1", new ConfigParsing().Parse("EURUSD", "Demo").Buy_Lot);
        }

        [Fact]
        public void APresetFileMissingAValueIsReplacedByTheDefaults()
        {
            new ConfigParsing().Parse("XAUUSD", "Live");
            // The preset file name ends with symbol plus status, here "XAUUSD" + "Live", and
            // exactly one such file may exist under the root.
            string file = Assert.Single(Directory.GetFiles(_root, "*XAUUSDLive.xml", SearchOption.AllDirectories));
            File.WriteAllText(file, "<DorleVanConfig><Sell_TP>9</Sell_TP></DorleVanConfig>");

            Config c = new ConfigParsing().Parse("XAUUSD", "Live");
            // The file's own Sell_TP of 9 is discarded as well: the whole preset falls back to the
            // defaults.
            Assert.Equal("0", c.Sell_TP);
            Assert.Contains(ErrWin.Shown, m => m.StartsWith("Config Parsing"));
            // The defaults are written back over the damaged file.
            Assert.Contains("<BuyStop_Range>300</BuyStop_Range>", File.ReadAllText(file));
        }

        [Fact]
        public void PluginDescriptorsAreReadFromEachPluginFolder()
        {
            // The scan joins its paths with '\', as on Windows; the test lays the files out the same way.
            string plugins = System.Windows.Forms.Application.StartupPath + @"\PowerBoolPlugins\";
            Directory.CreateDirectory(plugins);
            // This folder is complete, with a descriptor naming two Lua files that exist.
            string good = Directory.CreateDirectory(Path.Combine(plugins, "trail")).FullName;
            File.WriteAllText(Path.Combine(good, "plugin.xml"),
                "<Plugin><Version>1.2</Version><Name>Trail</Name><LuaFunction>f.lua</LuaFunction><LuaExe>run.lua</LuaExe></Plugin>");
            File.WriteAllText(good + @"\f.lua", "function f() end");
            File.WriteAllText(good + @"\run.lua", "f()");
            string bad = Directory.CreateDirectory(Path.Combine(plugins, "broken")).FullName;
            // This descriptor lacks a version and file entries, so the scan should skip it and
            // report an error.
            File.WriteAllText(Path.Combine(bad, "plugin.xml"), "<Plugin><Name>No files</Name></Plugin>");

            var found = new Plugins().SearchLua();

            LuaFile lua = Assert.Single(found);
            Assert.Equal(("Trail", "1.2", good), (lua.Name, lua.Ver, lua.Dir));
            // Each line comes back followed by "\n", even though the file was written without one.
            Assert.Equal("function f() end\n", lua.LuaFunction);
            Assert.Equal("f()\n", lua.LuaExe);
            Assert.Contains(ErrWin.Shown, m => m.StartsWith("Search Plugins"));
        }
    }
}
