using System;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.CustomerDisplay.ViewModels;
using Brinevex.Pos.DualCurrency.ViewModels;
using Brinevex.Pos.Updater.ViewModels;
using Brinevex.Pos.ViewModels;
using Brinevex.Tests.Storage;
using Xunit;
using DisplayConfig = Brinevex.Pos.CustomerDisplay.Config;
using PrintSettingsViewModel = Brinevex.Pos.Print.ViewModels.PrintSettingsViewModel;

namespace Brinevex.Tests.ViewModels
{
    [Collection(TillCollection.Name)]
    public class SettingsTests
    {
        /// <summary>
        /// The settings screen's save with the pages of the Lite program's modules whose Save hands
        /// on to their view models (print, dual currency, customer display, and the updater's panel
        /// on About): every page saves, and the customer display switched on on its page is on.
        /// </summary>
        [Fact]
        public void SavingTheSettingsScreenSavesEveryModulePage()
        {
            var stored = (DisplayConfig)Configuration<DisplayConfig>.Instance.Clone();
            try
            {
                using (var till = new Till())
                using (var print = new PrintSettingsViewModel())
                {
                    var display = new CustomerDisplaySettingsViewModel();
                    display.Config.IsEnabled = true;
                    var updater = new UpdaterSettingsViewModel();

                    var screen = new SettingsViewModel();
                    screen.Items.Add(new Page(print.Save));
                    screen.Items.Add(new Page(new DualCurrencyReceiptSettingsViewModel().Save));
                    screen.Items.Add(new Page(display.Save));
                    screen.Partials.Add(new Page(() => { updater.Save(); updater.Dispose(); }));

                    Assert.True(screen.Save());
                    Assert.True(Configuration<DisplayConfig>.Instance.IsEnabled);
                }
            }
            finally
            {
                stored.Save();
                stored.Reload();
            }
        }

        /// <summary>
        /// A settings page that saves as the module's page does: through its view model.
        /// </summary>
        private class Page : ISettingsPlugin, ISettingsPartialPlugin
        {
            private readonly Func<bool> save;

            public Page(Func<bool> save) => this.save = save;

            public Page(Action save) => this.save = () => { save(); return true; };

            public string DisplayName => null;

            public int DisplayIndex => 0;

            public bool IsRestartRequired => false;

            public bool IsDataConnectionChanged => false;

            public bool AllowSaveAfterDataConnectionChange => true;

            public bool Save() => save();

            public void Close()
            {
            }

            public void Initialize()
            {
            }
        }
    }
}
