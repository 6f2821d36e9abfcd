/*
 * Declares the WPF application class, adding nothing to Application.
 */
using System.Windows;
using System.Windows.Threading;

namespace Brinevex.Pos.Loyalty.Management
{
    public class App : Application
    {
    }
}
