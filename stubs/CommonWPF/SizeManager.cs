// A small working replacement for the outside library's keeper of splitter and column sizes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace com.garvilin.Common.UI
{
    /// <summary>
    /// Keeps the column widths of Grids (splitters) and of SmartListViews by the control's Name,
    /// and puts them back. Its Sizes are saved with the program's config.
    /// </summary>
    public class SizeManager
    {
        /// <summary>The kept widths (px) of each control's columns, by the control's Name.</summary>
        public Dictionary<string, List<double>> Sizes { get; set; } = new Dictionary<string, List<double>>();

        /// <summary>
        /// Puts back the grid's kept column widths: a pixel column gets its width, a star column
        /// a star weight of its width (so star columns keep their shares), an Auto column stays Auto.
        /// </summary>
        public void SplitterInit(Grid grid)
        {
            Restore(grid.Name, grid.ColumnDefinitions.Count, (i, width) =>
            {
                GridLength old = grid.ColumnDefinitions[i].Width;
                if (!old.IsAuto)
                {
                    grid.ColumnDefinitions[i].Width = new GridLength(width, old.IsStar ? GridUnitType.Star : GridUnitType.Pixel);
                }
            });
        }

        /// <summary>Keeps the grid's column widths as they are shown.</summary>
        public void SplitterUpdate(Grid grid)
        {
            Sizes[grid.Name] = grid.ColumnDefinitions.Select(column => column.ActualWidth).ToList();
        }

        /// <summary>Puts back the list's kept column widths.</summary>
        public void ColumnInit(SmartListView view)
        {
            GridViewColumnCollection columns = view.View.View.Columns;
            Restore(view.Name, columns.Count, (i, width) => columns[i].Width = width);
        }

        /// <summary>Keeps the list's column widths as they are shown.</summary>
        public void ColumnUpdate(SmartListView view)
        {
            Sizes[view.Name] = view.View.View.Columns.Select(column => column.ActualWidth).ToList();
        }

        /// <summary>
        /// Hands each kept width to <paramref name="set"/> when the control still has as many
        /// columns; a width of 0 (a column not shown when kept) is left alone.
        /// </summary>
        private void Restore(string name, int count, Action<int, double> set)
        {
            if (Sizes.TryGetValue(name, out List<double> widths) && widths.Count == count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (widths[i] > 0)
                    {
                        set(i, widths[i]);
                    }
                }
            }
        }
    }
}
