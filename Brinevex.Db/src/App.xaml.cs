/*
 * Records at startup, in a static flag, whether the application was launched with the "-a"
 * argument.
 */
using System;
using System.Linq;
using System.Windows;

namespace Brinevex.Db
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static bool IsAutoSetupEnabled { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The match is exact and case-sensitive; null Args gives false.
            IsAutoSetupEnabled = e.Args?.Any(x => x.Equals("-a")) == true;

            base.OnStartup(e);
        }
    }
}
