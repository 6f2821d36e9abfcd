/*
 * WPF application class that adds nothing to the Application base class.
 */
using System.Windows;

namespace Brinevex.Networking
{
    public class App : Application
    {
    }
}
