/*
 * Declares the WPF application class for this module; its constructor does nothing.
 */
using System.Windows;
using Brinevex.Pos.Core;

namespace Brinevex.Pos.MovingAveragePrice
{
    public class App : Application
    {
        public App()
        {

        }
    }
}
