/*
 * Hosts the company screen as a management plugin tagged with the "Management.Company" access key.
 * On construction it binds Save to the view model, refreshes countries on every load, and fills
 * its tab control with every IVisualPlugin in the "Company" region, sorted by DisplayIndex. Close
 * clears command and input bindings and then disposes the view model.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Management.Core;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Brinevex.Pos.Management.Views
{
    [Pos.Core.AccessKey("Management.Company")]
    public partial class CompanyView : UserControl, IManagementPlugin
    {
        public CompanyView()
        {
            this.InitializeComponent();

            this.DisplayName = Brinevex.Common.Text.TranslationService.GetTranslation("Management.Company");

            // Save is enabled only while the view model reports IsValid, as checked by CanSave.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, this.OnSave, this.CanSave));

            // The tab is loaded each time it is shown: the countries changed meanwhile are listed.
            this.Loaded += (sender, e) => this.viewModel.RefreshCountries();

            // fill tabs, add each plugin in Region to TabItem
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // OrderBy is stable and ascending: indexes 10, 10000 and -5 give tabs in order -5,
                // 10, 10000, and ties keep the locator's order.
                var items =
                    BrinevexContainer.Resolve<ItemsLocator>()
                        .GetItems<IVisualPlugin>("Company")
                        .OrderBy(x => x.DisplayIndex);

                foreach (var i in items)
                {
                    // The plugin control itself becomes the tab content, with its DisplayName as
                    // the header.
                    tabControl.Items.Add(new TabItem()
                    {
                        Header = i.DisplayName,
                        Content = i
                    });
                }
            }
        }

        private void OnSave(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.viewModel.Save(true);
        }

        private void CanSave(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.viewModel.IsValid;
        }

        public int DisplayIndex
        {
            get
            {
                return 500;
            }
        }

        public string DisplayName { get; }

        public object Icon
        {
            get
            {
                return _icon;
            }
        }

        public void Close()
        {
            // Remove bindings and dispose - avoid memory leaks

            this.ClearCommandAndInputBindings();

            ((Pos.ViewModels.ViewModelBase)this.viewModel).Dispose();
        }

        public void Initialize()
        {
            //NOP
        }

        static CompanyView()
        {
            // Parsed once in the static constructor and shared by every instance through Icon.
            _icon = Geometry.Parse("M12 7V3H2v18h20V7H12zM6 19H4v-2h2v2zm0-4H4v-2h2v2zm0-4H4V9h2v2zm0-4H4V5h2v2zm4 12H8v-2h2v2zm0-4H8v-2h2v2zm0-4H8V9h2v2zm0-4H8V5h2v2zm10 12h-8v-2h2v-2h-2v-2h2v-2h-2V9h8v10zm-2-8h-2v2h2v-2zm0 4h-2v2h2v-2z");
        }

        private static Geometry _icon;
    }
}
