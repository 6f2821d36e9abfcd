/*
 * Defines a WPF Application subclass whose constructor adds no setup of its own.
 */
using Brinevex.Pos.Management.Products.Views;
using System.Windows;
using System.Windows.Media.Animation;

namespace Brinevex.Pos.Management.Products
{
    public class App : Application
    {
        public App()
        {
        }
    }
}
