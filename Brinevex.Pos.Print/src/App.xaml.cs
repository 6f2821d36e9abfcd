/*
 * WPF application class whose constructor only calls the base Application constructor.
 */
using System.Windows;

namespace Brinevex.Pos.Print
{
    public class App : Application
    {
        public App() : base()
        {
        }
    }
}
