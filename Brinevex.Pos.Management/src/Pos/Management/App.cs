/*
 * Declares the WPF application type; its constructor adds nothing.
 */
using Brinevex.Pos.Management.Views;

namespace Brinevex.Pos.Management
{
    public class App : System.Windows.Application
    {
        public App()
        { }
    }
}
