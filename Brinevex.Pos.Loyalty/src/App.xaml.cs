/*
 * WPF application class; its constructor is empty and it adds no startup logic.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;
using System.Windows;

namespace Brinevex.Pos.Loyalty
{
    public class App : Application
    {
        public App()
        {
        }
    }
}
