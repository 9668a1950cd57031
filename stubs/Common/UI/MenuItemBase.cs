// A small working replacement for the outside library's preference row.
namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A row of a preference list.
    /// </summary>
    public class MenuItemBase
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
