/*
 * Collects a void reason for one or more order items and writes it onto them. The effective reason
 * is the free text when it is not blank after trimming, and otherwise the reason picked from the
 * list. Both reason setters also raise a change notification for VoidReason, so anything bound to
 * it refreshes. Running the command stamps the reason onto the items and then continues the
 * workflow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Common;
using Brinevex.Common.Helpers;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Extensions;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Modularity.Infrastructure;

namespace Brinevex.Pos.ViewModels
{
    public class VoidViewModel : WorkflowViewModel
    {
        private List<string> _voidReasons;
        private string selectedVoidReason;
        private string freeTextVoidReason;

        public RelayCommand SelectVoidReason
        {
            get; set;
        }

        public OrderItem Item
        {
            // Throws on an empty list, because the constructor rejects null but not an empty list.
            get => Items[0];
        }

        public VoidViewModel(List<OrderItem> items)
        {
            items.ThrowIfNull(nameof(items));

            Items = items;

            SelectVoidReason = new RelayCommand((x) =>
            {
                OnSelectVoidReason();
            },
            x =>
            {
                // Enabled only while either source yields a reason.
                return !String.IsNullOrEmpty(VoidReason);
            });
        }

        public bool IsSingleItemVoided
        {
            get => Items.Count == 1;
        }

        private void OnSelectVoidReason()
        {
            // Items that already carry a reason keep it. For example, with two items where one is
            // already voided, only the other one is set.
            foreach (var item in Items.Where(x => String.IsNullOrEmpty(x.VoidReason)))
            {
                item.VoidReason = VoidReason;
            }

            OnContinue();
        }

        public List<string> VoidReasons
        {
            get
            {
                if(_voidReasons == null)
                {
                    // Fetched on first access and cached. A null result would trigger another
                    // service call on the next read.
                    _voidReasons = BrinevexContainer.Resolve<IVoidService>().GetVoidReasonsNames();
                }
                
                return _voidReasons;
            }
        }

        public string SelectedVoidReason
        {
            get => selectedVoidReason;
            set
            {
                selectedVoidReason = value;
                OnPropertyChanged(nameof(SelectedVoidReason));
                OnPropertyChanged(nameof(VoidReason));
            }
        }

        public string FreeTextVoidReason
        {
            get => freeTextVoidReason;
            set
            {
                freeTextVoidReason = value;
                OnPropertyChanged(nameof(FreeTextVoidReason));
                OnPropertyChanged(nameof(VoidReason));
            }
        }

        public string VoidReason
        {
            // Blank free text such as "  " trims to null, so the selected reason is used instead.
            get => StringHelper.TrimToNull(FreeTextVoidReason) ?? SelectedVoidReason;
        }

        public List<OrderItem> Items { get; }

        public bool HasItems
        {
            // Reports whether any reasons exist, not whether Items has entries.
            get => VoidReasons.Any();
        }
    }
}
