// A small working replacement for the outside library's drag-and-drop item.
namespace com.garvilin.Common.UI
{
    /// <summary>
    /// An item of an IGroup.
    /// </summary>
    public interface IData
    {
        IGroup Parent { get; set; }
        bool IsReorderable { get; }
    }
}
