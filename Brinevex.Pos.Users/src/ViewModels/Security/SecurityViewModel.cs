/*
 * Builds the security settings screen: security keys grouped into sections, each marked editable
 * or not for the logged-in user, plus saving of edited levels. Items is built lazily on first
 * read. It merges keys from the built-in provider and every registered ISecurityKeyProvider,
 * applies levels stored by the user service, and groups the result by SecurityGroup.
 * MaxAccessLevel from the user facade decides whether the current user holds the highest level and
 * may edit every key. Refresh and Save both reload that maximum, and Refresh also drops Items so
 * the next read rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Pos.ViewModels;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade.Services;
using System.Reflection;

namespace Brinevex.Pos.Users.ViewModels.Security
{
    public class SecurityViewModel : ViewModelBase
    {
        /// <summary>
        /// Taken from the session once, when the view model is created; UserLevel reads AccessLevel
        /// from this object.
        /// </summary>
        private User currentUser = Session.Get<User>();


        public SecurityViewModel() : base()
        {
            // The designer skips the facade call, so MaxAccessLevel stays 0 there.
            if (!IsInDesignMode)
            {
                SetMaxAccessLevel();
            }
        }

        public void Refresh()
        {
            this.SetMaxAccessLevel();
            // Setting null raises PropertyChanged for Items, so bindings read the getter again and
            // it rebuilds the list with fresh keys and levels.
            this.Items = null;
        }

        private void SetMaxAccessLevel()
        {
            this.MaxAccessLevel = Singleton<UserFacade>.Instance.GetMaxAccessLevel();
        }

        private List<SecuritySection> _items;
        public List<SecuritySection> Items
        {
            get
            {
                if (_items == null)
                {
                    // Get all keys in default dictionary
                    Dictionary<string, SecurityKey> keys = new Dictionary<string, SecurityKey>();

                    List<SecurityKey> allKeys = SecurityKeyProvider.Keys.ToList();

                    // Add all registered keys.
                    allKeys.AddRange(
                        BrinevexContainer.Resolve<ItemsLocator>().GetItems<ISecurityKeyProvider>()
                        .SelectMany(x => x.Keys));

                    // A later key replaces an earlier one with the same name, so registered
                    // providers override built-in keys, and among providers the last one wins.
                    foreach (SecurityKey key in allKeys)
                    {
                        // Key is also from another module
                        if (keys.ContainsKey(key.Name))
                        {
                            keys[key.Name] = key;
                        }
                        else
                        {
                            keys.Add(key.Name, key);
                        }
                    }

                    // Stored levels apply only to names already in the dictionary; a stored key
                    // with no provider key of that name is ignored and never shown.
                    var dbKeys = BrinevexContainer.Resolve<IUserService>().GetSecurityKeys();

                    foreach (SecurityKey key in dbKeys)
                    {
                        if (keys.ContainsKey(key.Name))
                        {
                            keys[key.Name].Level = key.Level;
                        }
                    }

                    // Groups the de-duplicated dictionary, so each name appears once with its
                    // stored level.
                    var keyGroups = from key in keys.Values
                                    group key by key.SecurityGroup into g
                                    select new SecuritySection()
                                    {
                                        // Each section is titled by its SecurityGroup, and its
                                        // keys are sorted by Index, with non-ordered keys at 0.
                                        Name = g.Key,
                                        Items = (from x in g.AsEnumerable()
                                                 select new SecurityKeyViewModel(x, CanEdit(x.Level)))
                                                .OrderBy(x => x.Index)
                                                .ToList()
                                    };

                    _items = keyGroups.ToList();
                }

                return _items;
            }
            set
            {
                this._items = value;

                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// The highest-level user may edit every key; anyone else may edit only keys at or below
        /// their own level. Example: with UserLevel 5 and MaxAccessLevel 10, a level-5 key is
        /// editable and a level-7 key is not; with UserLevel 10 both are.
        /// </summary>
        private bool CanEdit(int level)
        {
            return this.IsUserWithHighestAcccessLevel || level <= this.UserLevel;
        }

        /// <summary>
        /// One titled group of keys shown together on the screen.
        /// </summary>
        public class SecuritySection
        {
            public string Name { get; set; }

            public List<SecurityKeyViewModel> Items { get; set; }

            public override string ToString()
            {
                return Name ?? base.ToString();
            }
        }

        public void Save()
        {
            // update before saving, so assigned access level cannot yet be set above user's (stale) access level
            this.SetMaxAccessLevel();

            // One editable key above the user's own level rejects the whole save. Example: with
            // UserLevel 5 and an editable key set to 6, the warning shows 5 in its message and
            // nothing is saved.
            if (this.Items.SelectMany(x => x.Items).Any(x => x.CanEdit && x.Level > this.UserLevel))
            {
                ShowDialog(string.Format(TranslationService.GetTranslation("Users.Security.Save.Error.AccessLevels.Message"), this.UserLevel), 
                    TranslationService.GetTranslation("Users.Security.Save.Error.AccessLevels"), 
                    Common.DialogType.Warning);

                return;
            }
            else
            {
                try
                {
                    // Every key is sent with its own call, editable or not. An exception stops the
                    // loop after the keys already sent, and is then logged and shown as an error
                    // notification.
                    foreach (var key in this.Items.SelectMany(x => x.Items))
                    {
                        Singleton<UserFacade>.Instance.SetSecurityLevel(key.Key);
                    }
                    
                    ShowNotification(TranslationService.GetTranslation("Users.Security.Save.Success"), Core.NotificationMessageType.Success);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    ShowNotification(ex.Message, Core.NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// In a static initializer GetCurrentMethod is the type initializer, so DeclaringType is
        /// this class.
        /// </summary>
        private static Brinevex.Common.Logging.ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Highest access level known to the user facade; compared with UserLevel to find the top
        /// user.
        /// </summary>
        public int MaxAccessLevel
        {
            get { return this._maxAccessLevel; }
            set
            {
                this._maxAccessLevel = value;
                this.OnPropertyChanged(nameof(MaxAccessLevel));
            }
        }

        private int _maxAccessLevel = 0;


        public int UserLevel { get { return currentUser.AccessLevel; } }

        /// <summary>
        /// Example: UserLevel 10 and MaxAccessLevel 10 give true, so CanEdit allows every key.
        /// </summary>
        public bool IsUserWithHighestAcccessLevel { get { return this.UserLevel == this.MaxAccessLevel; } }
    }

}
