/*
 * Declares the WPF application class, with no startup logic of its own.
 */
using System.Windows;

namespace Brinevex.Pos.ReceiptPrinter
{
    public class App : Application
    {
    }
}
