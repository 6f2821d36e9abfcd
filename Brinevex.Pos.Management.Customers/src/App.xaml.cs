/*
 * WPF application class whose constructor adds nothing to the base Application.
 */
namespace Brinevex.Pos.Management.Customers
{
    using System.Windows;

    public class App : Application
    {
        public App()
        {
        }
    }
}
