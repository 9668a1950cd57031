/*
 * Covers plug-in discovery of the two default filters, an input method written to a file and read
 * back through the factory, and the default filter's key maps. The factory reads in two steps:
 * Init takes each file's header, and LoadContent reads the rest. Weights are checked against the
 * keyboards' home keys, and each test cleans up what it writes into the program folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.garvilin.Common.Plugin;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.plugin.input;
using Xunit;

namespace com.garvilin.WeatherTyping.WTEditor.Tests
{
    public class InputMethodTests : IDisposable
    {
        // Bad files are logged; a log these tests start is removed after each.
        private readonly string _log = Path.Combine(AppContext.BaseDirectory, "WTEditor.log");
        /// <summary>
        /// xUnit builds a new instance for each test, so this records, per test, whether a log was
        /// already there. Only a log the test caused is deleted.
        /// </summary>
        private readonly bool _logged = System.IO.File.Exists(Path.Combine(AppContext.BaseDirectory, "WTEditor.log"));

        public void Dispose()
        {
            if (!_logged)
            {
                System.IO.File.Delete(_log);
            }
        }

        [Fact]
        public void LoaderFindsAndMakesTheDefaultFiltersAndLeavesOutABadModule()
        {
            TestResources.Use();
            string bad = Path.Combine(AppContext.BaseDirectory, "NotAPlugin.dll");
            // This file is not an assembly, so loading it fails. It is deleted in finally even if
            // Load throws, and its path must then be among the failures.
            System.IO.File.WriteAllText(bad, "not an assembly");
            try
            {
                PluginLoader.Load(AppContext.BaseDirectory);
            }
            finally
            {
                System.IO.File.Delete(bad);
            }
            Assert.Contains(bad, PluginLoader.Failures);

            PluginLoader.TypeInfo info = null;
            foreach (Type type in new[] { typeof(KeyFilterDefaultV1), typeof(InputFilterDefaultV1) })
            {
                // Each default filter's first interface names its plug-in kind, and exactly one
                // type must be registered for it.
                info = Assert.Single(PluginLoader.GetTypes(type.GetInterfaces()[0].FullName));
                Assert.Equal(type.FullName, info.TypeName);
                Assert.Equal(KnownSignature.GarvilinSystem, info.Author);
                Assert.False(string.IsNullOrEmpty(info.Name));
                Assert.Equal(1, info.Version);
                object made = PluginLoader.LoadPlugin(info.Module, info.InterfaceName, info.TypeName, false);
                Assert.IsType(type, made);
                Assert.NotSame(info.Instance, made);
                Assert.Equal(info.Module, PluginLoader.GetAssembly(info.TypeName).ModuleName);
            }
            // Reuses the last loop's module and interface with a type name that does not exist.
            // The loader throws a plain Exception carrying the ErrorUnknownPlugin text.
            Exception e = Assert.Throws<Exception>(() => PluginLoader.LoadPlugin(info.Module, info.InterfaceName, "No.Such.Filter", false));
            Assert.Equal(ResourceManager.Instance.GetString("ErrorUnknownPlugin"), e.Message);
        }

        [Fact]
        public void InputMethodIsWrittenAndReadBackAndABadFileIsLeftOut()
        {
            TestResources.Use();
            string folder = Path.Combine(AppContext.BaseDirectory, ResourceManager.Instance.GetString("FolderInputMethod"));
            string ext = "." + ResourceManager.Instance.GetString("InputMethodExt");
            IInputFilter filter = new InputFilterDefaultV1();
            InputMethodLocal im = new InputMethodLocal
            {
                Name = "Test", Author = "Someone", Version = 2, Language = new List<string> { "ja-JP", "en-US" },
                KeyFilter = new KeyFilterDefaultV1(), KeyFilterModule = "Core", KeyFilterName = typeof(KeyFilterDefaultV1).FullName,
                InputFilter = filter, InputFilterModule = "Core", InputFilterName = typeof(InputFilterDefaultV1).FullName,
            };
            filter.InitKeyMap();
            InputKeyboardImpl kb106 = new InputKeyboardImpl { Author = KnownSignature.GarvilinSystem, Name = ResourceManager.Instance.GetString("KB106"), Version = 1 };
            int plane = filter.GetPlane(kb106, filter.SupportedMode[1]);
            // Second keyboard (KB106) and second mode (Shift) give plane 3, as InitKeyMap lays out
            // two planes per keyboard.
            Assert.Equal(3, plane);
            Assert.Equal(-1, filter.GetPlane(kb106, "no such mode"));
            // A quote, a tab and a backslash must survive the writer's escaping and the reader's
            // Unescape.
            filter.KeyMaps[plane][WTKeyCode.AMD_2] = "\"\t\\";
            try
            {
                new InputMethodLocalWriter(Common.IO.File.Create(Path.Combine(folder, "Test" + ext))).Write(im, KeyManager.Instance.SignatureInfo);
                // This file has the right first line but lacks Author and the later header lines,
                // so reading fails and Init leaves it out. Single then finds only Test.
                System.IO.File.WriteAllText(Path.Combine(folder, "Bad" + ext), "WTInputMethod\t1\nName:Bad\n");
                InputMethodFactory.Init();

                InputMethodLocal read = (InputMethodLocal)Assert.Single(InputMethodFactory.InputMethods);
                Assert.Equal("Test", read.Name);
                // Init reads only the header, so the key maps stay null until LoadContent.
                Assert.Null(read.InputFilterKeyMaps);
                InputMethodFactory.LoadContent(read);
                Assert.Equal(im.Language, read.Language);
                Assert.Equal(im.InputFilterName, read.InputFilterName);
                Assert.Equal("\"\t\\", read.InputFilterKeyMaps[plane][WTKeyCode.AMD_2]);
                Assert.Equal(filter.KeyMaps[0], read.InputFilterKeyMaps[0]);
                Assert.Equal(im.Weight, read.Weight);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void InitKeyMapKeepsAPlanesMapAndFillsTheMissingOnes()
        {
            TestResources.Use();
            Dictionary<WTKeyCode, string> own = new Dictionary<WTKeyCode, string> { { WTKeyCode.A, "あ" } };
            // Plane 0 already has a map and plane 1 is null; planes 2 and 3 do not exist yet.
            InputFilterDefaultV1 filter = new InputFilterDefaultV1 { KeyMaps = new List<Dictionary<WTKeyCode, string>> { own, null } };
            filter.InitKeyMap();
            Assert.Equal(4, filter.KeyMaps.Count);
            Assert.Same(own, filter.KeyMaps[0]);
            Assert.Single(own);
            // Plane 1 is KB101 with Shift, where the 2 key types "@". Plane 2 is KB106 without
            // Shift.
            Assert.Equal("@", filter.KeyMaps[1][WTKeyCode.AMD_2]);
            Assert.Equal("¥", filter.KeyMaps[2][WTKeyCode.Yen]);
            Assert.Equal("\"", filter.KeyMaps[3][WTKeyCode.AMD_2]);
            // In KB106's Shift row the 0 key has no character, so no entry is made for it.
            Assert.False(filter.KeyMaps[3].ContainsKey(WTKeyCode.AMD_0));
        }

        [Fact]
        public void WeightIsTheDistanceFromTheNearestHomeKey()
        {
            TestResources.Use();
            // Weights depend on the keyboards' home keys, so the keyboard list is loaded first.
            InputKeyboardFactory.Init();
            InputFilterDefaultV1 filter = new InputFilterDefaultV1();
            filter.InitKeyMap();
            // Yen is not among KB101's keys, so "★" on this KB101 plane is expected to get no
            // weight (null). "¥", typed on KB106, gets one.
            filter.KeyMaps[0][WTKeyCode.Yen] = "★";
            Dictionary<string, double?> weight = new InputMethodLocal { InputFilter = filter }.Weight;
            Assert.Equal(0, weight["f"]);
            Assert.Equal(0, weight[";"]);
            // F and ; are home keys. G is one key from F, T is farther and 5 farther still.
            Assert.True(0 < weight["g"] && weight["g"] < weight["t"] && weight["t"] < weight["5"]);
            Assert.NotNull(weight["¥"]);
            Assert.Null(weight["★"]);
        }
    }
}
