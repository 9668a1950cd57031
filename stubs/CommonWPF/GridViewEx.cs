// A small working replacement for the outside library's horizontal list with drag-and-drop reordering.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// Reports a move made by a drop: <paramref name="dragData"/> left <paramref name="groupFrom"/>,
    /// where <paramref name="dragAfter"/> followed it, and went into <paramref name="groupTo"/>
    /// just before <paramref name="overBefore"/>.
    /// </summary>
    public delegate void ReorderEventHandler(IGroup groupFrom, IGroup groupTo, IData dragData, IData dragAfter, IData overBefore);

    /// <summary>
    /// A horizontal list of IData items, wrapping onto more rows where its width is bounded. A
    /// reorderable item can be dragged onto an item of any GridViewEx and goes just before it; a
    /// drag that starts on a Thumb is left to the Thumb.
    /// </summary>
    public class GridViewEx : ItemsControl
    {
        private static readonly string DragFormat = typeof(DragItem).FullName;

        private IData _pressed;
        private Point _pressedAt;

        /// <summary>Raised once after each move made by a drop on this list.</summary>
        public event ReorderEventHandler ReorderEvent;

        /// <summary>What a drag carries: the item and the one that followed it in its list.</summary>
        private class DragItem
        {
            public IData Data;
            public IData After;
        }

        public GridViewEx()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(WrapPanel));
            ItemsPanel = new ItemsPanelTemplate(panel);
            // A background makes the whole area, hollow parts of the items too, take the mouse.
            Background = Brushes.Transparent;
            AllowDrop = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _pressed = null;
            if (VisualTree.FindUp(e.OriginalSource as DependencyObject, element => element is Thumb || element == this) is Thumb)
            {
                return;
            }
            IData item = ItemAt(e.GetPosition(this));
            if (item != null && item.IsReorderable)
            {
                _pressed = item;
                _pressedAt = e.GetPosition(this);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_pressed == null || e.LeftButton != MouseButtonState.Pressed)
            {
                _pressed = null;
                return;
            }
            Vector moved = e.GetPosition(this) - _pressedAt;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            DragItem drag = new DragItem { Data = _pressed };
            _pressed = null;
            int index = Items.IndexOf(drag.Data);
            if (index + 1 < Items.Count)
            {
                drag.After = Items[index + 1] as IData;
            }
            DragDrop.DoDragDrop(this, new DataObject(DragFormat, drag), DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = Target(e) != null ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Moves the dragged item before the item dropped on, through their groups, and reports it.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            IData target = Target(e);
            if (target == null)
            {
                return;
            }
            e.Handled = true;
            DragItem drag = (DragItem)e.Data.GetData(DragFormat);
            IGroup from = drag.Data.Parent;
            IGroup to = target.Parent;
            from.Remove(drag.Data);
            to.Insert(target, drag.Data);
            drag.Data.Parent = to;
            ReorderEvent?.Invoke(from, to, drag.Data, drag.After, target);
        }

        /// <summary>
        /// The item under the drag that the dragged item may go before; null where the drop would
        /// change nothing (on the item itself or on the one that already follows it).
        /// </summary>
        private IData Target(DragEventArgs e)
        {
            DragItem drag = e.Data.GetDataPresent(DragFormat) ? e.Data.GetData(DragFormat) as DragItem : null;
            IData target = ItemAt(e.GetPosition(this));
            if (drag == null || target == null || target == drag.Data || target == drag.After)
            {
                return null;
            }
            return target;
        }

        /// <summary>
        /// The item whose container covers the point (relative to this list), or null.
        /// </summary>
        private IData ItemAt(Point point)
        {
            foreach (object item in Items)
            {
                UIElement container = ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (container != null && container.IsVisible
                    && container.TransformToAncestor(this).TransformBounds(new Rect(container.RenderSize)).Contains(point))
                {
                    return item as IData;
                }
            }
            return null;
        }
    }
}
