/*
 * Defines the WPF application class, which adds nothing to Application's default behavior.
 */
using System.Windows;

namespace Brinevex.Pos.Print.Stations
{
    public class App : Application
    {
        public App()
            : base()
        {
        }
    }
}
