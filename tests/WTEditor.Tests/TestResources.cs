using com.garvilin.Common.Resource;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.garvilin.WeatherTyping.WTEditor.Tests
{
    /// <summary>
    /// Points the resource lookup at the editor's resources, as the program does at start.
    /// </summary>
    public static class TestResources
    {
        public static System.Resources.ResourceManager Use()
        {
            var resources = Properties.Resources.ResourceManager;
            ResourceManager.Instance.Resources = resources;
            return resources;
        }
    }
}
