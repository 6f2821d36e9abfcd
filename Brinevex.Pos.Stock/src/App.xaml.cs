/*
 * Defines the WPF application class, which has only an empty constructor.
 */
namespace Brinevex.Pos.Stock
{
    public class App : System.Windows.Application
    {
        public App()
        {
        }
    }
}
