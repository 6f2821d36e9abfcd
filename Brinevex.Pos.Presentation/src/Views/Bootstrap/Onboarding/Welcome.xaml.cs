using System.Windows;
using System.Windows.Controls;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Wpf.Toolkit;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : BrinevexPage
	{
		public Welcome()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Page loaded event handler.
		/// </summary>
		protected override void OnPageLoaded()
		{
			base.OnPageLoaded();

			// Stores the page's DataContext as VIEW_MODEL on the current workflow, so the running
			// setup steps can read it.
			BrinevexContainer
				.Resolve<WorkflowExecutor>()
				.Current
				.SetVariable("VIEW_MODEL", this.DataContext);

			// Paired with the removal on unload, so each reload of the frame leaves one handler.
			cbLanguage.SelectionChanged += OnLanguageChanged;
		}

		/// <summary>
		/// On page unload overriden event handler.
		/// </summary>
		protected override void OnPageUnloaded()
		{
			cbLanguage.SelectionChanged -= OnLanguageChanged;
		}

		/// <summary>
		/// On language changed event handler.
		/// </summary>
		private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
		{
			// Refresh the frame containing this page:
			this.FindVisualParent<Frame>()?.Refresh();
		}
	}
}
