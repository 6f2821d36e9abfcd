/*
 * Adds a receipt translation tab to the PrintSettings region that shares its view model with the
 * Settings page. When loaded, it finds the enclosing TabControl and copies the DataContext of the
 * tab whose content is a Settings control. Its own Save has nothing to persist.
 */
using Brinevex.Pos.Common;
using Brinevex.Wpf.Toolkit;
using System.Linq;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.ReceiptPrinter.Views
{
    [Region("PrintSettings")]
    public partial class TranslateReceiptView : UserControl, IEmbeddedSettingsPlugin
    {
        public TranslateReceiptView()
        {
            InitializeComponent();

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TabControl tabControl = this.GetNearestContainer<TabControl>();

            // If no TabControl is found, the handler stays attached and tries again on the next
            // Loaded event.
            if (tabControl != null)
            {
                foreach (TabItem item in tabControl.Items.Cast<TabItem>())
                {
                    if ((item.Content as Settings) != null)
                    {
                        this.DataContext = (item.Content as Settings).DataContext;

                        break;
                    }
                }

                // Detached after the first successful search, even if no Settings tab was found.
                this.Loaded -= OnLoaded;
            }
        }

        public string DisplayName
        {
            get
            {
                return TranslationService.GetTranslation("ReceiptPrinter.Receipt.Customize.Localize");
            }
        }

        public int DisplayIndex
        {
            // Higher than the Settings page's index of 0.
            get { return 10; }
        }

        public void Close()
        {
            this.Loaded -= OnLoaded;
        }

        public void Initialize()
        {

        }

        public bool Save()
        {
            return true;
        }
    }
}
