/*
 * Declares the WPF application type, adding nothing beyond what Application already provides.
 */
using System.Windows;

namespace Brinevex.Pos.PriceLists
{
    public class App : Application
    {
    }
}
