using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the settings screen: the settings pages of the program and its modules,
    /// saved together.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        public SettingsViewModel()
        {
            if (!IsInDesignMode)
            {
                foreach (var item in BrinevexContainer.Resolve<ItemsLocator>().GetItems<ISettingsPlugin>().OrderBy(x => x.DisplayIndex))
                {
                    Items.Add(item);
                }
            }
        }

        public ObservableCollection<ISettingsPlugin> Items { get; } = new ObservableCollection<ISettingsPlugin>();

        /// <summary>
        /// The settings panels that the pages show, saved with them.
        /// </summary>
        public List<ISettingsPartialPlugin> Partials { get; } = new List<ISettingsPartialPlugin>();

        /// <summary>
        /// Saves every page, stopping at the first that fails, then the partial settings; true
        /// when all were saved. Listeners learn whether a page needs a restart.
        /// </summary>
        public bool Save()
        {
            if (Items.Any(x => !x.Save()))
            {
                return false;
            }

            if (Partials.Any(x => !x.Save()))
            {
                return false;
            }

            var isRestartRequired = Items.Any(x => x.IsRestartRequired || x.IsDataConnectionChanged);

            EventAggregator.Instance.GetEvent<SettingsChangedEvent>().Publish(new SettingsChangedPayload { IsRestartRequired = isRestartRequired });

            if (isRestartRequired)
            {
                OnRestartRequired(true);
            }

            return true;
        }

        protected override void OnDisposing()
        {
            foreach (var item in Items)
            {
                item.Close();
            }
        }
    }
}
