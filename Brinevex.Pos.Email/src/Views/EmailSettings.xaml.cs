/*
 * Settings page for the e-mail account: the form edits a private copy of the stored account, and
 * Save writes that copy, reloads the shared settings and then asks every embedded plugin to save.
 * Close is passed on to the plugins as well.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Brinevex.Pos.Email.Views
{
    /// <summary>
    /// The e-mail settings page: the account, then the "EmailSettings" plugins, each on its tab.
    /// </summary>
    public partial class EmailSettings : UserControl, ISettingsPlugin
    {
        /// <summary>
        /// Edits go to this copy, so the shared settings stay as they were until Save, and leaving
        /// the page without saving discards the edits.
        /// </summary>
        private readonly Config config = (Config)Configuration<Config>.Instance.Clone();
        private List<IEmbeddedSettingsPlugin> plugins;

        public EmailSettings()
        {
            InitializeComponent();

            DataContext = config;
            // The password box is not bound, so the password is copied in here and read back by
            // hand in Save.
            passwordBox.Password = config.Password;

            // In the designer no plugins are loaded and the list stays null, which is why Save and
            // Close use null checks.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Tabs appear in ascending DisplayIndex order.
                plugins = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IEmbeddedSettingsPlugin>(Constants.REGION_EMAIL_SETTINGS).OrderBy(x => x.DisplayIndex).ToList();
                plugins.ForEach(x => tabControlEmail.Items.Add(new TabItem { Header = x.DisplayName, Content = x }));
            }
        }

        public string DisplayName => TranslationService.GetTranslation("Settings.Email");

        public int DisplayIndex => 500;

        public bool IsRestartRequired => false;

        public bool IsDataConnectionChanged => false;

        public bool AllowSaveAfterDataConnectionChange => true;

        public void Initialize()
        {
        }

        public bool Save()
        {
            config.Password = passwordBox.Password;
            config.Save();
            // The stored copy was written from the clone, so the shared instance is reloaded for
            // other readers to pick up the new values.
            Configuration<Config>.Instance.Reload();

            // All stops at the first plugin whose Save returns false, leaving the rest unsaved;
            // with no plugins the page reports success.
            return plugins?.All(x => x.Save()) ?? true;
        }

        public void Close()
        {
            plugins?.ForEach(x => x.Close());
        }
    }
}
