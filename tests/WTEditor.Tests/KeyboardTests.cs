/*
 * Covers keyboard files: a keyboard written with InputKeyboardLocalWriter and read back through
 * InputKeyboardFactory.LoadContent, the list Init builds from the keyboard folder, and the two
 * shipped keyboards. Folder also puts the test resources in use. Because of that, string lookups
 * work before any file is touched.
 */
using System.IO;
using System.Linq;
using com.garvilin.Common.IO;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.plugin.input;
using Xunit;
using IOFile = System.IO.File;
using Key = com.garvilin.WeatherTyping.model.input.InputKeyboardImpl.KeyTop;
using Line = com.garvilin.WeatherTyping.model.input.InputKeyboardImpl.KeyLine;

namespace com.garvilin.WeatherTyping.WTEditor.Tests
{
    public class KeyboardTests
    {
        private static string Folder()
        {
            TestResources.Use();
            return Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("FolderInputKeyboard"));
        }

        [Fact]
        public void AKeyboardWrittenReadsBackWithoutItsPlaceholders()
        {
            string path = Path.Combine(Folder(), "written.tmp");
            var keyboard = new InputKeyboardLocal() { Name = "Mine", Author = "me", Version = 3 };
            // The third key is a placeholder. The writer must leave it out, so no "Empty" text is
            // written and the line reads back with two keys.
            keyboard.KeyLines.Add(new Line() { KeyTops = { new Key() { KeyCode = WTKeyCode.Tab, Width = 1.5 },
                new Key() { KeyCode = WTKeyCode.F, Width = 1, Margin = 0.25, IsHome = true }, new Key() { IsPlaceHolder = true } } });
            keyboard.KeyLines.Add(new Line() { KeyTops = { new Key() { KeyCode = WTKeyCode.Space, Width = 7, Margin = 2.5 } } });
            try
            {
                new InputKeyboardLocalWriter(com.garvilin.Common.IO.File.Create(path)).Write(keyboard, KeyManager.Instance.SignatureInfo);
                Assert.DoesNotContain("Empty", IOFile.ReadAllText(path));

                var read = new InputKeyboardLocal() { Path = path };
                InputKeyboardFactory.LoadContent(read);
                Assert.Equal(("Mine", "me", 3), (read.Name, read.Author, read.Version));
                // Each line's keys are listed as code, width, margin and home, then "|". Tab's
                // unset margin reads back as 0.
                Assert.Equal(new[] { "Tab 1.5 0 False", "F 1 0.25 True", "|", "Space 7 2.5 False", "|" },
                    read.KeyLines.SelectMany(l => l.KeyTops.Select(k => k.KeyCode + " " + k.Width + " " + k.Margin + " " + k.IsHome).Append("|")));
                // Reading also sets each key's Parent to its line, marks the key free and gives it
                // height 1.
                Assert.All(read.KeyLines, l => Assert.All(l.KeyTops, k => Assert.True(k.Parent == l && k.IsFree && k.Height == 1)));

                // This short file, a header and one four-field key line, must be rejected with the
                // corrupt-keyboard message.
                IOFile.WriteAllText(path, "WTKeyboard\t1\nName:x\nAuthor:y\nVersion:1\nTab\t1\t0\t0\n");
                // This is cleared so that LoadContent reads the damaged file again.
                read.IsLoaded = false;
                Assert.Equal(ResourceManager.Instance.GetString("ErrorInputKeyboardCorrupt"),
                    Assert.Throws<System.Exception>(() => InputKeyboardFactory.LoadContent(read)).Message);
            }
            finally
            {
                IOFile.Delete(path);
            }
        }

        [Fact]
        public void InitListsTheReadableFilesAndFindGivesTheListedInstance()
        {
            string bad = Path.Combine(Folder(), "bad." + ResourceManager.Instance.GetString("InputKeyboardExt"));
            IOFile.WriteAllText(bad, "not a keyboard\n");
            InputKeyboardFactory.Init();
            IOFile.Delete(bad);
            // The result is two, the shipped keyboards. The bad file was present during Init and
            // was left out.
            Assert.Equal(2, InputKeyboardFactory.InputKeyboards.Count);
            string name = ResourceManager.Instance.GetString("KB101");
            InputKeyboardImpl found = InputKeyboardFactory.Find(KnownSignature.GarvilinSystem, name, 1);
            Assert.Same(InputKeyboardFactory.InputKeyboards.Single(k => k.Name == name), found);
            // Find matches author, name and version, so asking for the same keyboard as version 2
            // gives null.
            Assert.Null(InputKeyboardFactory.Find(KnownSignature.GarvilinSystem, name, 2));
        }

        [Theory]
        [InlineData("KB101", WTKeyCode.Quote)]
        [InlineData("KB106", WTKeyCode.Muhenkan)]
        public void TheShippedKeyboardsLoad(string nameKey, WTKeyCode own)
        {
            // This is called only so the test resources are in use.
            Folder();
            InputKeyboardFactory.Init();
            InputKeyboardImpl keyboard = InputKeyboardFactory.Find(KnownSignature.GarvilinSystem, ResourceManager.Instance.GetString(nameKey), 1);
            InputKeyboardFactory.LoadContent(keyboard);
            Assert.Equal(5, keyboard.KeyLines.Count);
            Assert.Contains(keyboard.KeyLines.SelectMany(l => l.KeyTops), k => k.KeyCode == own);
            // Row 2 is the home row. Its home keys, in order, are A S D F J K L and Semicolon.
            Assert.Equal(new[] { WTKeyCode.A, WTKeyCode.S, WTKeyCode.D, WTKeyCode.F, WTKeyCode.J, WTKeyCode.K, WTKeyCode.L, WTKeyCode.Semicolon },
                keyboard.KeyLines[2].KeyTops.Where(k => k.IsHome).Select(k => k.KeyCode));
        }
    }
}
