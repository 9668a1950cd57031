// A small working replacement for the outside library's list row marker.
namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A row of a SmartListView.
    /// </summary>
    public interface ISmartListItem
    {
    }
}
