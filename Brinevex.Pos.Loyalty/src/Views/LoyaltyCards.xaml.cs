/*
 * Customer editor tab that lists a customer's loyalty cards and hands user actions to its
 * viewModel. The Customer property passes straight through to the view model. The Delete command
 * and the Return key in the card box call the view model's delete and add actions. OnBeforeSave
 * applies the cards through the view model, and Save itself always reports success.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Management.Customers;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Wpf.Toolkit.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Loyalty.Views
{
    /// <summary>
    /// Interaction logic for LoyaltyCards.xaml
    /// </summary>
    public partial class LoyaltyCards : UserControl, ICustomerPlugin
    {
        public LoyaltyCards()
        {
            InitializeComponent();

            // Delete is enabled by CanDelete only while a card is selected, and runs the view
            // model's DeleteCard command.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, OnDelete, CanDelete));
        }

        private void OnDelete(object sender, ExecutedRoutedEventArgs e)
        {
            viewModel.DeleteCard.Execute(null);
        }

        private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewModel.SelectedItem != null;
        }

        public Customer Customer
        {
            get
            {
                return viewModel.Customer;
            }
            set
            {
                viewModel.Customer = value;
            }
        }

        public int DisplayIndex
        {
            // A fixed position among the customer plugin tabs.
            get { return 1; }
        }

        public string DisplayName
        {
            get
            {
                return TranslationService.GetTranslation("Management.Customers.Customer.Loyalty.Cards");
            }
        }

        public void Initialize()
        {

        }
        public void OnBeforeSave()
        {
            viewModel.ApplyLoyaltyCards();
        }

        public bool Save()
        {
            return true;
        }

        private void OnCardNumberKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                viewModel.OnAddCard();

                // Marking Return handled stops the key from reaching other handlers after the card
                // is added.
                e.Handled = true;
            }
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            // Focus is set at Background priority so it runs after the click finishes, leaving the
            // cursor in the card number box for the next entry.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                tbCard.Focus();
                Keyboard.Focus(tbCard);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
