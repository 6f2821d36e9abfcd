using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Networking.ViewModels;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Realm.Client;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Networking.Views
{
	/// <summary>
	/// Interaction logic for DatabaseSelectionView.xaml
	/// </summary>
	public partial class DatabaseSelectionView : UserControl, Brinevex.Modularity.IPlugin, IConnectionResolver
	{
		/// <summary>
		/// The view model is created by the markup, so it exists once InitializeComponent returns.
		/// </summary>
		public DatabaseSelectionView()
		{
			InitializeComponent();
			passwordBox.Password = viewModel.Password;
		}

		/// <summary>
		/// A PasswordBox has no bindable password: the view model takes each change.
		/// </summary>
		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			viewModel.Password = passwordBox.Password;
		}

		public void Initialize()
		{
		}

		/// <summary>
		/// Runs at startup to settle the connection; the view's own view model saves whatever the
		/// user selected.
		/// </summary>
		public void Resolve()
		{
			viewModel.Save();
		}
	}
}
