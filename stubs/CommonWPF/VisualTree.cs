// A small working replacement for the outside library's visual tree walks, used by its controls.
using System;
using System.Windows;
using System.Windows.Media;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// Finds elements up and down the visual tree.
    /// </summary>
    internal static class VisualTree
    {
        /// <summary>
        /// The element itself or its nearest parent that matches, or null.
        /// </summary>
        public static DependencyObject FindUp(DependencyObject element, Func<DependencyObject, bool> match)
        {
            while (element != null && !match(element))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element;
        }

        /// <summary>
        /// The first descendant that matches, depth first, or null.
        /// </summary>
        public static DependencyObject FindDown(DependencyObject element, Func<DependencyObject, bool> match)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                DependencyObject found = match(child) ? child : FindDown(child, match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
