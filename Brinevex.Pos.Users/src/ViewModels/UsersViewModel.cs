/*
 * Backs the users list screen: it loads users from the facade, filters them by the disabled-users
 * switch, tracks the selection, and deletes a user after confirmation. Two lists are kept: _users
 * holds every loaded user, and Items holds the shown subset. Filter changes therefore rebuild
 * Items from _users without another load, and delete and UpdateItem change both lists.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Exceptions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Management.ViewModels;
using Brinevex.Pos.ViewModels;
using Brinevex.Pos.Common;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Brinevex.Common.Logging;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brinevex.Pos.Users.ViewModels
{

    /// <summary>
    /// Provides binding model for Users view
    /// </summary>
    public class UsersViewModel : ManagementViewModelBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every user from the last load, disabled ones included; Items is filtered from this.
        /// </summary>
        IEnumerable<User> _users;
        /// <summary>
        /// Users
        /// </summary>
        private ObservableCollection<User> _items;

        /// <summary>
        /// Selected user
        /// </summary>
        private User _selectedItem;

        /// <summary>
        /// Gets or sets delete command
        /// </summary>
        public RelayCommand Delete { get; set; }

        #region Binding properties


        /// <summary>
        /// Disabled users are shown by default.
        /// </summary>
        private bool _showDisabledUsers = true;

        #endregion

        public UsersViewModel()
            : base()
        {
            // The enable check looks only at SelectedItem and ignores the parameter, while the
            // action deletes the user passed as the parameter.
            Delete = new RelayCommand((x) => OnDelete((User)x), (x) => CanEdit());
        }

        /// <summary>
        /// Checks whether the selected user has the same or lower access level than the current user
        /// </summary>
        internal bool CanEdit()
        {
            // The lifted comparison gives false when nothing is selected or there is no session
            // user. Example: a selected level of 3 against one's own level of 5 gives true; 7
            // against 5 gives false.
            return SelectedItem?.AccessLevel <= Session.Get<User>()?.AccessLevel;
        }

        protected override void OnDisposing()
        {
            this.Delete = null;
        }

        /// <summary>
        /// Raises deletion of specified user. Displays confirmation message before performing this operation
        /// </summary>
        /// <param name="user">User to be deleted</param>
        private void OnDelete(User user)
        {
            // Deleting the logged-in user is refused before any dialog appears.
            if (user.Id.Equals(Session.Get<User>().Id))
            {
                ShowNotification(TranslationService.GetTranslation("Users.Delete.Error.CurrentUser"), NotificationMessageType.Error);
            }
            else if (ShowDialog(string.Format(TranslationService.GetTranslation("Users.Delete.Confirmation"), user.FullName),
                TranslationService.GetTranslation("Management.Users.Delete"),
                MessageBoxButton.YesNo, DialogType.Question) == true)
            {
                try
                {
                    // Both lists drop the user only after the facade delete succeeds. A
                    // DataViolationException shows its own message, and other errors are logged
                    // and shown.
                    Singleton<UserFacade>.Instance.Delete(user);

                    this.Items.Remove(user);
                    _users = _users.Where(x => !x.Equals(user)).ToList();
                }
                catch (DataViolationException)
                {
                    ShowNotification(TranslationService.GetTranslation("Users.Delete.Error.DataViolation"), NotificationMessageType.Error);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(ex.Message, NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Gets users
        /// </summary>
        public ObservableCollection<User> Items
        {
            get
            {
                // The first read triggers the load.
                if (_items == null)
                {
                    LoadUsers();
                }

                return _items;
            }
            private set
            {
                _items = value;

                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Loads users
        /// </summary>
        private void LoadUsers()
        {
            _users = Singleton<UserFacade>.Instance.GetUsers();

            // Assigns the field directly, so no PropertyChanged is raised here; Refresh raises it
            // itself.
            _items = new ObservableCollection<User>(_users.Where(x => ShowDisabledUsers || x.IsEnabled));
        }


        /// <summary>
        /// Gets or sets selected item
        /// </summary>
        public User SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;

                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        /// <summary>
        /// Gets or sets indicator whether to show disabled users
        /// </summary>
        public bool ShowDisabledUsers
        {
            get
            {
                return _showDisabledUsers;
            }
            set
            {
                if (_showDisabledUsers != value)
                {
                    _showDisabledUsers = value;

                    OnPropertyChanged(nameof(ShowDisabledUsers));

                    // Filter changes rebuild the shown list from the cached _users, and the setter
                    // raises PropertyChanged.
                    Items = new ObservableCollection<User>(_users.Where(x => ShowDisabledUsers || x.IsEnabled));
                }
            }
        }

        /// <summary>
        /// Refreshes users
        /// </summary>
        public void Refresh()
        {
            LoadUsers();
            OnPropertyChanged(nameof(Items));
        }

        /// <summary>
        /// Replaced selected item with user if found
        /// </summary>
        /// <param name="user"></param>
        internal void UpdateItem(User user)
        {
            // Replaces the selected user with the given one in both lists; when the selection is
            // not in Items, nothing changes.
            var idx = Items.IndexOf(SelectedItem);

            if (idx < 0)
                return;

            // _users is updated too, so a later filter change still shows the replacement.
            _users = _users.Select(x => x.Equals(SelectedItem) ? user : x).ToList();
            Items[idx] = user;

            // Reselects the new object, since the old reference is no longer in the list.
            SelectedItem = Items[idx];
        }
    }
}
