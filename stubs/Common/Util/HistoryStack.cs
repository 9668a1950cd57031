// A small working replacement for the outside library's undo history.
using System.Collections.Generic;

namespace com.garvilin.Common.Util
{
    /// <summary>
    /// An undo list with a cursor: the entries before the cursor can be undone, the ones after it
    /// redone.
    /// </summary>
    public class HistoryStack<T>
    {
        private readonly List<T> _items = new List<T>();
        private int _cursor = 0;

        /// <summary>
        /// Drops the redo side and adds the entry.
        /// </summary>
        public void Push(T item)
        {
            _items.RemoveRange(_cursor, _items.Count - _cursor);
            _items.Add(item);
            _cursor = _items.Count;
        }

        /// <summary>
        /// The entry just before the cursor.
        /// </summary>
        public T Top()
        {
            return _items[_cursor - 1];
        }

        public void Pop()
        {
            _cursor--;
        }

        public void Repush()
        {
            _cursor++;
        }

        public bool CanPop()
        {
            return _cursor > 0;
        }

        public bool CanRepush()
        {
            return _cursor < _items.Count;
        }

        public void Clear()
        {
            _items.Clear();
            _cursor = 0;
        }
    }
}
