/*
 * Holds the business day for a workflow step. It is loaded lazily from the order facade and moved
 * one day ahead when the current task's IsClosingDay variable is true. The command toggles whether
 * the date can be edited.
 */
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using System;

namespace Brinevex.Pos.ViewModels
{
    public class SelectBusinessDayViewModel : WorkflowViewModel
    {
        private bool _isBusinessDaySelectionEnabled;
        public RelayCommand SelectBusinessDay { get; set; }

        public SelectBusinessDayViewModel()
        {
            SelectBusinessDay = new RelayCommand(x =>
            {
                // Each run flips the flag, so the same command both enables and disables
                // selection.
                IsBusinessDaySelectionEnabled = !IsBusinessDaySelectionEnabled;
            });

            // when closing day, set day to next day.
            if(Executor.CurrentTask.GetVariable<bool>("IsClosingDay"))
            {
                BusinessDay = BusinessDay.AddDays(1);
            }
        }

        /// <summary>
        /// The setter sets this before storing the value, so the getter loads from the facade only
        /// until the first assignment, including its own.
        /// </summary>
        private bool isBusinessDaySet;
        public override DateTime BusinessDay
        {
            get
            {
                if (!isBusinessDaySet)
                {
                    BusinessDay = Singleton<OrderFacade>.Instance.GetBusinessDay();
                }

                return base.BusinessDay;
            }
            set
            {
                isBusinessDaySet = true;

                base.BusinessDay = value;
            }
        }

        public bool IsBusinessDaySelectionEnabled
        {
            get => _isBusinessDaySelectionEnabled;
            set
            {
                _isBusinessDaySelectionEnabled = value;

                OnPropertyChanged(nameof(IsBusinessDaySelectionEnabled));
            }
        }
    }
}
