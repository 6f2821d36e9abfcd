using System.Windows;
using System.Windows.Controls;
using Brinevex.Api;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events.Bootstrap;
using Brinevex.Pos.Common.Tasks.Bootstrap;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;

namespace Brinevex.Pos
{
    /// <summary>
    /// Starts the program: runs Bootstrap, shows its progress in a small window, opens the main
    /// window once the modules are loaded and reports a failed start.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger<App>();

        private Bootstrap bootstrap;
        private Window progressWindow;
        private TextBlock progressText;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            TranslationService.Language = ApplicationData.Instance.Language;

            BrinevexContainer.Register(new WorkflowExecutor());
            // The cloud account service's stand-in (stubs/Brinevex.Api).
            BrinevexContainer.Register<IApiService>(new ApiService());

            progressText = new TextBlock { Margin = new Thickness(24), TextWrapping = TextWrapping.Wrap };
            progressWindow = new Window
            {
                Title = "Brinevex",
                Content = progressText,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            progressWindow.Show();

            bootstrap = new Bootstrap();
            bootstrap.ProgressChanged += OnBootstrapProgressChanged;
            bootstrap.Loaded += OnBootstrapLoaded;
            bootstrap.Error += OnBootstrapError;
            bootstrap.Run();
        }

        private void OnBootstrapProgressChanged(object sender, BootstrapProgressEventArgs e)
        {
            progressText.Text = e.Message;
        }

        private void OnBootstrapLoaded(object sender, BootstrapProgressEventArgs e)
        {
            MainWindow = new MainWindow();
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
            progressWindow.Close();
        }

        /// <summary>
        /// A step's error that the start goes on from, to its error pages, is no failed start:
        /// the start fails when its workflow ends cancelled.
        /// </summary>
        private void OnBootstrapError(object sender, BootstrapErrorEventArgs e)
        {
            if (BrinevexContainer.Resolve<WorkflowExecutor>().CurrentTask is BootstrapTaskBase)
            {
                return;
            }

            logger.Error("The program could not start", e.Exception ?? new System.Exception(TranslationService.GetTranslation("Bootstrap.Error")));

            MessageBox.Show(e.Exception?.Message ?? TranslationService.GetTranslation("Bootstrap.Error"), "Brinevex", MessageBoxButton.OK, MessageBoxImage.Error);

            Shutdown(1);
        }
    }
}
