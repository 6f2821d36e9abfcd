/*
 * Edits the list of void reasons in memory and writes it back in one call. Items is loaded sorted
 * by Rank. Add appends a trimmed new name. Delete removes an item and remembers it in the deleted
 * list if it was already stored. Save numbers the ranks by list position, passes the items and the
 * deleted reasons to the void service, then reloads.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.Management.ViewModels
{
    /// <summary>
    /// The void reasons offered when an item is voided: added and removed here, ranked by their
    /// order in the list, and stored together on Save.
    /// </summary>
    public class VoidReasonsViewModel : ViewModelBase
    {
        /// <summary>
        /// Stored reasons (non-null Id) removed since the last load. Save passes them on, and
        /// LoadItems empties the list.
        /// </summary>
        private readonly List<VoidReason> deleted = new List<VoidReason>();
        private VoidReason selectedItem;
        private string newName;

        public VoidReasonsViewModel()
        {
            // Add can run only while NewName holds something other than whitespace.
            Add = new RelayCommand(x => OnAdd(), x => !string.IsNullOrWhiteSpace(NewName));

            LoadItems();
        }

        /// <summary>
        /// Resolved from the container each time it is used; no service instance is held.
        /// </summary>
        private static IVoidService Service => BrinevexContainer.Resolve<IVoidService>();

        public ObservableCollection<VoidReason> Items { get; } = new ObservableCollection<VoidReason>();

        public RelayCommand Add { get; }

        public VoidReason SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public string NewName
        {
            get { return newName; }
            set
            {
                newName = value;
                OnPropertyChanged(nameof(NewName));
            }
        }

        public void LoadItems()
        {
            // The deleted list is cleared along with Items, so a reload drops pending deletions.
            deleted.Clear();
            Items.Clear();

            foreach (var reason in Service.GetVoidReasons().OrderBy(x => x.Rank))
            {
                Items.Add(reason);
            }
        }

        private void OnAdd()
        {
            // Leading and trailing spaces are trimmed from the name. The new reason has no Id
            // until the service stores it.
            Items.Add(new VoidReason { Name = NewName.Trim(), DateCreated = DateTime.Now });
            // Clearing NewName also disables Add until another name is typed.
            NewName = null;
        }

        public void Delete(VoidReason reason)
        {
            // A reason that has never been stored (Id null) is just dropped from Items. A reason
            // that isn't in the list is ignored.
            if (Items.Remove(reason) && reason.Id != null)
            {
                deleted.Add(reason);
            }
        }

        public void Save()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Ranks are rewritten from list position, so three items become 0, 1 and 2, even
                // if their previous ranks had gaps.
                Items[i].Rank = i;
            }

            Service.Save(Items.ToList(), deleted);

            // Reloading reads back what the service stored, including Ids for new reasons, and
            // empties the deleted list.
            LoadItems();
        }
    }
}
