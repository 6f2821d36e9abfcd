using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
    /// <summary>
    /// Interaction logic for Setup.xaml: each IOnboardingPlugin of the modules (the company, VAT
    /// rates, payment types) as a tab of its own, in DisplayIndex order.
    /// </summary>
    public partial class Setup : Page
    {
        public Setup()
        {
            // Loads the XAML; named elements stay null until this returns.
            InitializeComponent();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                foreach (var plugin in BrinevexContainer.Resolve<ItemsLocator>().GetItems<IOnboardingPlugin>().OrderBy(x => x.DisplayIndex))
                {
                    plugin.Initialize();
                    tabControl.Items.Add(new TabItem { Header = plugin.DisplayName, Content = plugin });
                }
            }

            navigation.NextCommand = new RelayCommand(x => OnNext());
        }

        /// <summary>
        /// Saves each page that saves on Next (the others store their entries on their own Add),
        /// then goes on as the other pages' Next does.
        /// </summary>
        private void OnNext()
        {
            foreach (var plugin in tabControl.Items.Cast<TabItem>().Select(x => x.Content).OfType<IOnboardingPlugin>().Where(x => x.CanSave))
            {
                plugin.Save(false);
            }

            ((OnboardingViewModel)DataContext).Next.Execute(null);
        }
    }
}
