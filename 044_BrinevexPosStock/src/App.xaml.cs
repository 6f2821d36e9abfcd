/*
 * WPF application class whose constructor only runs the base Application constructor.
 */
namespace Brinevex.Pos.Stock
{
    using System.Windows;

    public partial class App : Application
    {
        public App()
            : base()
        {
        }
    }
}
