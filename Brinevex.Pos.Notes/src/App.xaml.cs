/*
 * A WPF application class whose constructor only calls the base constructor.
 */
using Brinevex.Pos.Notes.Views;
using System.Windows;

namespace Brinevex.Pos.Notes
{
    public class App : Application
    {
        public App() : base()
        {
        }
    }
}
