/*
 * Extends a WPF ListView so its GridView columns can be sorted by header click or by code.
 * Attached properties on each column give the semicolon-separated property names to sort by,
 * whether the column is the default order, and whether clicks on it are honoured. Once
 * AllowUserDefinedSort hooks header clicks, each click picks a direction and calls Sort. Sort
 * rebuilds the default collection view's sort descriptions, swaps header arrow templates,
 * remembers the column and direction, and raises SortChanged.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DradaVia.VaDebuggerTools
{
    class SortableListView : ListView
    {
        /// <summary>
        /// Semicolon-separated list of item property names the column sorts by; unset or empty
        /// means only the ordinal key is used.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName", typeof(string), typeof(SortableListView));

        /// <summary>
        /// Marks the column whose ascending order is the natural order; in that state its header
        /// gets the empty template instead of an up arrow.
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.RegisterAttached("IsDefault", typeof(bool), typeof(SortableListView),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to true; a column set to false ignores header clicks but can still be sorted by
        /// calling Sort.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(SortableListView),
                new PropertyMetadata(true));


        // event delegate
        public delegate void SortChangedHandler(SortableListView sender, GridViewColumn column, ListSortDirection direction);
        public event SortChangedHandler SortChanged;

        /// <summary>
        /// Column and direction of the last applied sort; they start as null and Ascending, so the
        /// first click on any column sorts ascending.
        /// </summary>
        private GridViewColumn _lastColumnClicked;
        private ListSortDirection _lastDirection;

        public SortableListView()
        {
        }

        public void AllowUserDefinedSort()
        {
            // GridViewColumnHeader derives from ButtonBase, so header clicks bubble up to this
            // list as ButtonBase.ClickEvent.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
        }

        private void DoSort(string sortBy, ListSortDirection direction)
        {
            // The default view belongs to the source collection, so every control bound to it sees
            // this sort; a null ItemsSource gives a null view and nothing is sorted.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.ItemsSource);

            if (dataView != null)
            {
                dataView.SortDescriptions.Clear();
                // Example: "Name;;Line" yields Name then Line, with the empty entry dropped, both
                // in the same direction.
                string[] columns = sortBy.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string sortDescription in columns)
                {
                    dataView.SortDescriptions.Add(new SortDescription(sortDescription, direction));
                }

                // The ordinal is always sorted last, keeps the sorting stable.
                dataView.SortDescriptions.Add(new SortDescription("ordinal", direction));

                dataView.Refresh();
            }
        }

        private void GridViewColumnHeaderClickedHandler(object sender,
                                                RoutedEventArgs e)
        {
            // Clicks from other buttons inside the list arrive here too; anything that is not a
            // column header, or a header without a column, is ignored.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null) return;
            if (headerClicked.Column == null) return;
            if (!GetEnabled(headerClicked.Column)) return;

            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // A new column starts ascending; clicking the same column again flips the last
                // direction, e.g. Ascending, Descending, Ascending.
                if (headerClicked.Column != _lastColumnClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                Sort(headerClicked.Column, direction);
            }
        }

        public void Sort(GridViewColumn column, ListSortDirection direction = ListSortDirection.Ascending)
        {
            // Repeating the current sort does nothing: no resort, no template change and no
            // SortChanged event.
            if (_lastColumnClicked == column && _lastDirection == direction) return;

            string sortBy = GetSortPropertyName(column);
            // An empty sort list still sorts by ordinal in the chosen direction.
            if (string.IsNullOrEmpty(sortBy))
                sortBy = "";

            bool sortToDefault = GetIsDefault(column);

            DoSort(sortBy, direction);

            // Templates are looked up by resource key; a missing key gives null, which leaves the
            // header without a template.
            if (sortToDefault && direction == ListSortDirection.Ascending)
            {
                column.HeaderTemplate = TryFindResource("HeaderTemplateEmpty") as DataTemplate;
            }
            else
            {
                column.HeaderTemplate =
                    TryFindResource(direction == ListSortDirection.Ascending ? "HeaderTemplateArrowUp" : "HeaderTemplateArrowDown")
                        as DataTemplate;
            }

            // Remove arrow from previously sorted header
            if (_lastColumnClicked != null && _lastColumnClicked != column)
            {
                // Only one header shows an arrow at a time.
                _lastColumnClicked.HeaderTemplate =
                    TryFindResource("HeaderTemplateEmpty")
                        as DataTemplate;
            }

            // State is saved only after the templates change, so the check above still compares
            // against the previous column.
            _lastColumnClicked = column;
            _lastDirection = direction;

            if (SortChanged != null)
            {
                SortChanged(this, _lastColumnClicked, _lastDirection);
            }
        }

        public void Sort(string header, ListSortDirection direction = ListSortDirection.Ascending)
        {
            // Null or empty names are ignored; otherwise the first column whose string header
            // matches exactly is sorted, and no match does nothing.
            if (header == null || header == "") return;

            GridViewColumn clickedColumn = null;

            // View must be a GridView here; the cast throws for any other view.
            GridView gridView = (GridView)View;
            foreach (GridViewColumn column in gridView.Columns)
            {
                // Columns whose header is not a string never match.
                if (column.Header is string && (string)column.Header == header)
                {
                    clickedColumn = column;
                    break;
                }
            }

            if (clickedColumn != null)
            {
                Sort(clickedColumn, direction);
            }
        }

        public static string GetSortPropertyName(GridViewColumn obj)
        {
            return (string)obj.GetValue(SortPropertyNameProperty);
        }
        public static void SetSortPropertyName(GridViewColumn obj, string value)
        {
            obj.SetValue(SortPropertyNameProperty, value);
        }
        public static bool GetIsDefault(GridViewColumn obj)
        {
            return (bool)obj.GetValue(IsDefaultProperty);
        }
        public static void SetIsDefault(GridViewColumn obj, bool value)
        {
            obj.SetValue(IsDefaultProperty, value);
        }

        public static bool GetEnabled(GridViewColumn obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }
        public static void SetEnabled(GridViewColumn obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }
    }
}
