/*
 * Edits a customer's loyalty card numbers as a list of strings. Assigning a different, non-null
 * Customer loads that customer's card numbers by Id from the customer facade. The add and delete
 * commands change only the local collection. ApplyLoyaltyCards copies the collection back to the
 * customer.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Loyalty.ViewModels
{
    /// <summary>
    /// LoyaltyCardsViewModel class - view model for loyalty card maintenance.
    /// </summary>
    public class LoyaltyCardsViewModel : ViewModelBase
    {
        private Customer _customer;

        private ObservableCollection<string> _cardNumbers;

        private string _cardNumber;
        private string _selectedItem;

        public RelayCommand AddCard { get; set; }
        public RelayCommand DeleteCard { get; set; }

        public LoyaltyCardsViewModel()
        {
            // In design mode no commands are created, so the command properties stay null.
            if (!IsInDesignMode)
            {
                // Adding is enabled only while CardNumber holds non-whitespace text. OnAddCard
                // repeats the same check because it is public and can be called directly.
                AddCard = new RelayCommand((x) => OnAddCard(), (x) => !string.IsNullOrWhiteSpace(CardNumber));
                DeleteCard = new RelayCommand((x) => OnDeleteCard(), (x) => SelectedItem != null);
            }
        }

        private void OnDeleteCard()
        {
            // Removes the first card number equal to the selected string.
            CardNumbers.Remove(SelectedItem);
        }

        /// <summary>
        /// Gets or sets the customer model.
        /// </summary>
        /// <value>The customer</value>
        public Customer Customer
        {
            get
            {
                return _customer;
            }
            set
            {
                // Unlike the other setters here, this one raises no change notification. Assigning
                // null keeps the previous card numbers.
                if (_customer != value)
                {
                    _customer = value;

                    if (_customer != null)
                    {
                        LoadLoyaltyCards();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the card numbers.
        /// </summary>
        public ObservableCollection<string> CardNumbers
        {
            get
            {
                return _cardNumbers;
            }
            set
            {
                _cardNumbers = value;

                OnPropertyChanged("CardNumbers");
            }
        }

        /// <summary>
        /// Apply loyalty cards to out local Customer variable.
        /// </summary>
        internal void ApplyLoyaltyCards()
        {
            // Copies the collection into a new list, so later edits reach the customer only if
            // this is called again. Customer and CardNumbers must both be non-null.
            Customer.LoyaltyCards = CardNumbers.ToList();
        }

        /// <summary>
        /// Gets or sets the card number.
        /// </summary>
        /// <value>The card number.</value>
        public string CardNumber
        {
            get
            {
                return _cardNumber;
            }
            set
            {
                _cardNumber = value;

                OnPropertyChanged("CardNumber");
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;

                OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Load loyalty cards.
        /// </summary>
        private void LoadLoyaltyCards()
        {
            // Assigned through the setter, so the CardNumbers change is raised.
            CardNumbers = new ObservableCollection<string>(Singleton<CustomerFacade>.Instance.GetLoyaltyCards(Customer.Id));
        }

        /// <summary>
        /// Called when [add card].
        /// </summary>
        public void OnAddCard()
        {
            if (!string.IsNullOrWhiteSpace(CardNumber))
            {
                // The duplicate check uses exact, case-sensitive string equality with no trimming,
                // so "123" and " 123" count as different cards.
                if (CardNumbers.Any(x => x == CardNumber))
                {
                    ShowNotification(TranslationService.GetTranslation("Management.Customers.Customer.Loyalty.Cards.Duplicate"));
                }
                else
            {
                CardNumbers.Add(CardNumber);

                // The input is cleared only after a successful add. The AddCard can-execute check
                // then fails until new text is typed.
                CardNumber = string.Empty;
            }
        }
        }
    }
}
