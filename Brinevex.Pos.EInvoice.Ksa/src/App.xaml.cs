/*
 * Empty WPF application class deriving from System.Windows.Application, with no members.
 */
namespace Brinevex.Pos.EInvoice.Ksa
{
    public class App : System.Windows.Application
    {
    }
}
