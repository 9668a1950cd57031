// A small working replacement for the outside library's visual tree helper.
using System.Windows;
using System.Windows.Media;

namespace com.garvilin.Common.UI
{
    public static class VisualHelper
    {
        /// <summary>
        /// The nearest visual ancestor of <paramref name="child"/> (not the child itself) that is a
        /// <typeparamref name="T"/>, or null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }
    }
}
