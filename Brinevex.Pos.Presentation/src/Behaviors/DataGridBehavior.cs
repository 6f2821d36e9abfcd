/*
 * Adds a FullRowSelect attached property to DataGrid. Setting it to true switches the grid to
 * single selection and handles MouseDown. On each press, the handler finds the row that contains
 * the clicked element, selects it and moves keyboard focus onward from it.
 */
using Brinevex.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Brinevex.Pos.Presentation.Behaviors
{
    /// <summary>
    /// Behaviors for <see cref="DataGrid"/>.
    /// </summary>
    public static class DataGridBehavior
    {
        /// <summary>
        /// Defaults to false and is typed bool; its changes run OnFullRowSelectChanged.
        /// </summary>
        public static readonly DependencyProperty FullRowSelectProperty =
          DependencyProperty.RegisterAttached("FullRowSelect", typeof(bool), typeof(DataGridBehavior),
          new UIPropertyMetadata(false, OnFullRowSelectChanged));

        public static bool GetFullRowSelect(DataGrid grid)
        {
            return (bool)grid.GetValue(FullRowSelectProperty);
        }

        public static void SetFullRowSelect(DataGrid grid, bool value)
        {
            grid.SetValue(FullRowSelectProperty, value);
        }

        private static void OnFullRowSelectChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to anything other than a DataGrid is ignored.
            DataGrid grid = depObj as DataGrid;

            if (grid == null)
                return;

            // A value that is not a bool, such as one cleared to null, detaches the mouse handler.
            if (!(e.NewValue is bool))
            {
                grid.MouseDown -= OnMouseDown;
                return;
            }

            // Only true changes the selection mode and subscribes; false takes no action here.
            if ((bool)e.NewValue)
            {
                grid.SelectionMode = DataGridSelectionMode.Single;

                grid.MouseDown += OnMouseDown;
            }
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is the innermost element hit, such as a text block inside a cell, so
            // the row is looked up from there.
            DependencyObject obj = e.OriginalSource as DependencyObject;

            if (obj != null)
            {
                // When no containing row is found, the press is left alone.
                DataGridRow row = obj.GetNearestContainer<DataGridRow>();

                if (row != null)
                {
                    if (!row.IsSelected)
                        row.IsSelected = true;

                    // Moves keyboard focus from the row to the next element in traversal order.
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

        }
    }
}
