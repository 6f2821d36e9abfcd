/*
 * WPF application class for the email reporting module, with no members of its own.
 */
namespace Brinevex.Pos.Email.Reporting
{
    using System.Windows;

    public class App : Application
    {
    }
}
