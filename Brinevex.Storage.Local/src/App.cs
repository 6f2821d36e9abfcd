/*
 * Declares the WPF application class, with an empty constructor and no startup logic.
 */
using System.Windows;

namespace Brinevex.Storage.Local
{
    public class App : Application
    {
        public App()
        {

        }
    }
}
