/*
 * A modal dialog that lists export plugins from Items. Clicking an entry raises Selected with the
 * plugin bound to that entry, then sets DialogResult to true. Items reads and writes the items
 * control's ItemsSource directly.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Presentation.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Brinevex.Pos.Management.Products.Views.Dialogs
{
    /// <summary>
    /// Lets the user pick one of several product export plugins; Selected carries the choice.
    /// </summary>
    public partial class ExportSelectionDialog : ModalDialog
    {
        public ExportSelectionDialog()
        {
            InitializeComponent();
        }

        public event EventHandler<ProductExportSelectedEventArgs> Selected;

        public override bool AllowBackdrop => true;

        public IEnumerable<IExportPlugin> Items
        {
            // Returns exactly what was assigned, and null before anything has been set.
            get { return (IEnumerable<IExportPlugin>)itemsControl.ItemsSource; }
            set { itemsControl.ItemsSource = value; }
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            // Each entry's DataContext is its plugin, so the clicked element identifies the
            // choice. Selected is raised before DialogResult is set.
            Selected?.Invoke(this, new ProductExportSelectedEventArgs((IExportPlugin)((FrameworkElement)sender).DataContext));

            DialogResult = true;
        }
    }
}
