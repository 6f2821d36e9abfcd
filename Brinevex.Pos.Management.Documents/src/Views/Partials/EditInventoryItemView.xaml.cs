/*
 * Edits one document item held by the view model and reports the outcome through
 * DocumentItemChanged. Save sends the item with the edit mode, while closing the flyout sends only
 * a cancel flag. The constructor binds the Save command and defers focusing the quantity box until
 * the view has loaded.
 */
using Brinevex.Pos.Management.Documents.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Documents.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Documents.Views.Partials
{
    /// <summary>
    /// Interaction logic for EditInventoryItemView.xaml
    /// </summary>
    public partial class EditInventoryItemView : Brinevex.Pos.Management.Core.IDocumentPropertyEditor
    {
        /// <summary>
        /// Keeps the enum's default value unless the two-argument constructor sets it, and is
        /// returned unchanged with each save.
        /// </summary>
        EditMode editMode;

        public EditInventoryItemView(DocumentItem item)
        {
            InitializeComponent();

            viewModel.Item = item;
            // Save has no CanExecute handler here, so it is always enabled, even with invalid
            // input.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));

            Loaded += OnLoaded;
        }

        public EditInventoryItemView(DocumentItem item, EditMode mode)
            : this(item)
        {
            editMode = mode;
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            // Moving focus to the button takes it off the active text box, so its pending binding
            // value is committed before the item is sent.
            btnSave.Focus();

            if (DocumentItemChanged != null)
            {
                DocumentItemChanged(this, new DocumentItemChangedEventArgs { Item = viewModel.Item, EditMode = editMode });
            }
        }

        private void OnCloseFlyout(object sender, RoutedEventArgs e)
        {
            if (DocumentItemChanged != null)
            {
                // A cancel carries no Item, so handlers must check IsCanceled first.
                DocumentItemChanged(this, new DocumentItemChangedEventArgs { IsCanceled = true });
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing means focus is set only on the first load.
            Loaded -= OnLoaded;

            // Input priority, not ApplicationIdle as in the other editors; focus is set once
            // pending input has been handled.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                // Sets both logical focus within this scope and keyboard focus on the quantity
                // box.
                FocusManager.SetFocusedElement(this, tbQuantity);
                Keyboard.Focus(tbQuantity);
                tbQuantity.Focus();

            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        public string Title { get; set; }

        public event EventHandler<DocumentItemChangedEventArgs> DocumentItemChanged;
    }
}
