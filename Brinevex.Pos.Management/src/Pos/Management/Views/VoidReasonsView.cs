/*
 * Management screen for void reasons, placed in the Company region with display index 10. It
 * routes the standard Delete, Save and Refresh commands to its view model.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.Management.Views.Partials;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Management.Views
{
    [Region("Company")]
    public partial class VoidReasonsView : UserControl, IVisualPlugin
    {
        public string DisplayName { get; private set; }

        public int DisplayIndex => 10;

        public VoidReasonsView()
        {
            this.InitializeComponent();

            // The display name is translated once, when the view is built.
            this.DisplayName = TranslationService.GetTranslation("Management.Void.Reasons");

            // CanDelete enables Delete only while an item is selected, so OnDelete never passes
            // null.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, CanDelete));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave));
            // Refresh reloads the items from the view model's source and throws away any edits
            // that were not saved.
            this.CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, OnRefresh));
        }

        private void OnRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.LoadItems();
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.Save();
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            this.viewModel.Delete(this.viewModel.SelectedItem);
        }

        private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            // Routed commands query this again as focus or input changes, so the Delete button
            // follows the selection.
            e.CanExecute = this.viewModel.SelectedItem != null;
        }

        public void Initialize() { }
    }
}
