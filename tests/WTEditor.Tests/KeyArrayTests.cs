/*
 * Checks that KeyLabel reads a key's text from one plane of a filter and that Write puts edited
 * labels back into that plane alone.
 */
using System.Linq;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.WeatherTyping.model.input;
using com.garvilin.WeatherTyping.plugin.input;
using com.garvilin.WeatherTyping.view;
using Xunit;

namespace com.garvilin.WeatherTyping.WTEditor.Tests
{
    public class KeyArrayTests
    {
        [Fact]
        public void LabelsOfAPlaneAreReadAndWrittenBackIntoThatPlaneOnly()
        {
            TestResources.Use();
            IInputFilter filter = new InputFilterDefaultV1();
            filter.InitKeyMap();
            InputKeyboardImpl keyboard = new InputKeyboardImpl { Author = KnownSignature.GarvilinSystem, Name = ResourceManager.Instance.GetString("KB101"), Version = 1 };
            // This is KB101 with Shift, so plane - 1 is the same keyboard without Shift.
            int plane = filter.GetPlane(keyboard, filter.SupportedMode[1]);
            KeyLabel[] keys = { new KeyLabel(filter, plane, WTKeyCode.AMD_1), new KeyLabel(filter, plane, WTKeyCode.Grave), new KeyLabel(filter, plane, WTKeyCode.Space) };
            // Space has no entry in that plane, so it reads empty.
            Assert.Equal(new[] { "!", "~", "" }, keys.Select(k => k.Label));

            keys[0].Label = "ぬ";
            // An empty label removes the key from the map, while the full-width space below is
            // kept as text.
            keys[1].Label = "";
            keys[2].Label = "　";
            KeyLabel.Write(filter, plane, keys);
            Assert.Equal("ぬ", filter.KeyMaps[plane][WTKeyCode.AMD_1]);
            Assert.False(filter.KeyMaps[plane].ContainsKey(WTKeyCode.Grave));
            Assert.Equal("　", filter.KeyMaps[plane][WTKeyCode.Space]);
            // The no-Shift plane keeps its "1".
            Assert.Equal("1", filter.KeyMaps[plane - 1][WTKeyCode.AMD_1]);

            // A plane without a map gets one; no plane (-1) reads empty and takes no writes.
            filter.KeyMaps[0] = null;
            KeyLabel.Write(filter, 0, keys);
            Assert.Equal("ぬ", filter.KeyMaps[0][WTKeyCode.AMD_1]);
            Assert.Equal("", new KeyLabel(filter, -1, WTKeyCode.AMD_1).Label);
            KeyLabel.Write(filter, -1, keys);
        }
    }
}
