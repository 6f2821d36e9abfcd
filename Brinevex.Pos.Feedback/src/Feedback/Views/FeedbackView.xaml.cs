/*
 * Code-behind for the page that binds a FeedbackViewModel and routes the standard Save command to
 * it. The model is created with the page but becomes the DataContext only when the page loads.
 */
using Brinevex.Pos.Feedback.ViewModels;
using Brinevex.Pos.Presentation.Views;
using System.Windows;
using System.Windows.Input;

namespace Brinevex.Pos.Feedback.Views
{
    public partial class FeedbackView : BrinevexPage
    {
        readonly FeedbackViewModel viewModel = new FeedbackViewModel();

        public FeedbackView()
        {
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, OnSave, CanSave));
        }

        protected override void OnPageLoaded()
        {
            base.OnPageLoaded();

            this.DataContext = viewModel;
        }

        private void OnSave(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.Send();
        }

        private void CanSave(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF re-queries this, so Save stays disabled while the form is invalid or a send is
            // running.
            e.CanExecute = viewModel.IsValid && !viewModel.IsBusy;
        }
    }
}
