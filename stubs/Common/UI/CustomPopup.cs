// A small working replacement for the outside library's popup.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// A popup that can take the focus and be dragged by a Thumb inside it.
    /// </summary>
    public class CustomPopup : Popup
    {
        /// <summary>
        /// Focuses the first focusable element of the popup. Call it after opening: the focus moves
        /// once the opened popup has been laid out.
        /// </summary>
        public void SetFocus()
        {
            UIElement child = Child;
            if (child != null)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                    child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
            }
        }

        /// <summary>
        /// A popup paints nothing behind its content, so a panel without a background gets the
        /// window's.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (Child is Panel panel && panel.Background == null)
            {
                panel.Background = SystemColors.WindowBrush;
            }
        }

        /// <summary>
        /// DragDelta handler for a Thumb in the popup: moves the popup by the drag.
        /// </summary>
        protected void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            HorizontalOffset += e.HorizontalChange;
            VerticalOffset += e.VerticalChange;
        }
    }
}
