/*
 * Code-behind for the connection selection control; it only loads its XAML layout and adds no
 * logic.
 */
using Brinevex.Realm.Client;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Networking.Views.Partials
{
	/// <summary>
	/// Interaction logic for ConnectionSelectionControl.xaml
	/// </summary>
	public partial class ConnectionSelectionControl : UserControl
	{
		public ConnectionSelectionControl()
		{
			InitializeComponent();
		}
	}
}
