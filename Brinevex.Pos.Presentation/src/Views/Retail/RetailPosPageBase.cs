/*
 * Base for retail point-of-sale pages that keeps keyboard focus on the search box when the page is
 * enabled or the InputKey command runs. It also resets the workflow order number before reloading,
 * and resizes the right column after splitter drags.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Retail
{
    public abstract class RetailPosPageBase : PosPageBase
    {
        public RetailPosPageBase() : base()
        {
            this.IsEnabledChanged += OnEnabledChanged;

            // Running InputKey clears the selected item, then moves focus to the search box.
            this.CommandBindings.Add(new CommandBinding(PosCommands.InputKey, OnEscapeKey));
        }

        protected override void OnPageUnloaded()
        {
            base.OnPageUnloaded();

            this.IsEnabledChanged -= OnEnabledChanged;
        }

        private void OnEscapeKey(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.SelectedItem = null;

            FocusSearchBox();
        }

        private void OnEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus moves only when the page turns enabled, not when it turns disabled.
            if ((bool)e.NewValue == true)
            {
                FocusSearchBox();
            }
        }

        /// <summary>
        /// Clearing OrderNumber on the current workflow step means LoadCurrentOrder runs with no
        /// order number set.
        /// </summary>
        protected void OnNewOrder(object sender, RoutedEventArgs e)
        {
            ((WorkflowViewModel)ViewModel).Executor.Current.SetVariable("OrderNumber", null);
            ViewModel.LoadCurrentOrder();
        }

        protected override void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // With the width at 300, a 120 drag leaves 180, while a 350 drag sets 0 so the width
            // never goes negative.
            if (e.HorizontalChange > ViewModel.LayoutRightColumnWidth)
            {
                ViewModel.LayoutRightColumnWidth = 0;
            }
            else
            {
                ViewModel.LayoutRightColumnWidth -= e.HorizontalChange;
            }
        }
    }
}
