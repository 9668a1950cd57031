// A small working replacement for the outside library's drag-and-drop group.
namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A group whose items can be dragged out of it and into it.
    /// </summary>
    public interface IGroup
    {
        void Remove(IData item);

        /// <summary>
        /// Puts the item just before <paramref name="before"/>.
        /// </summary>
        void Insert(IData before, IData item);
    }
}
