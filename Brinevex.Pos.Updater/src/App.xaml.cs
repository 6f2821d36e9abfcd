/*
 * Declares the WPF application class for the updater; it has no members.
 */
namespace Brinevex.Pos.Updater {
    public class App : System.Windows.Application {
    }
}
