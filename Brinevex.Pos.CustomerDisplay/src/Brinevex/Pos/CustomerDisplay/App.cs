/*
 * Empty WPF Application subclass whose constructor adds nothing to the base.
 */
using System.Windows;

namespace Brinevex.Pos.CustomerDisplay
{
    public class App : Application
    {
        public App()
        {
        }
    }
}
