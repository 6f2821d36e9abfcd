/*
 * Declares an empty WPF Application subclass with no startup logic of its own.
 */
using System.Windows;

namespace Brinevex.Pos.CashRegisters
{
    public class App : Application
    {
    }
}
