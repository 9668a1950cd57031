// A small working replacement for the outside library's key listener.
namespace com.garvilin.Common.UI
{
    /// <summary>
    /// Something that handles a key; true when it took the key.
    /// </summary>
    public interface IKeyboardListener
    {
        bool OnKey(int key);
    }
}
