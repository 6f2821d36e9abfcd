/*
 * Declares the WPF application type; it adds no members of its own.
 */
using System.Windows;

namespace Brinevex.Pos.Print.Stations
{
    public class App : Application
    {
    }
}
