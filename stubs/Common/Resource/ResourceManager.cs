// A small working replacement for the outside library's resource lookup.
using System.Globalization;

namespace com.garvilin.Common.Resource
{
    /// <summary>
    /// Looks strings up in the resources and culture that the program sets at start.
    /// </summary>
    public class ResourceManager
    {
        public static ResourceManager Instance { get; } = new ResourceManager();

        public System.Resources.ResourceManager Resources { get; set; }
        public CultureInfo Culture { get; set; }

        public string GetString(string key)
        {
            return Resources.GetString(key, Culture);
        }
    }
}
