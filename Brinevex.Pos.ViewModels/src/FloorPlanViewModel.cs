/*
 * Wraps a floor plan for display. The name writes through to the model, and each of the model's
 * tables gets its own view model, built once in the constructor.
 */
using Brinevex.Pos.Core.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// A floor plan and its tables.
    /// </summary>
    public class FloorPlanViewModel : ViewModelBase
    {
        public FloorPlanViewModel(FloorPlan floorPlan)
        {
            Model = floorPlan;
            // Later additions to floorPlan.Items are not mirrored here, so the add-table code adds
            // to both lists.
            Items = new ObservableCollection<FloorPlanTableViewModel>(floorPlan.Items.Select(x => new FloorPlanTableViewModel(x)));
        }

        public FloorPlan Model { get; }

        public string Name
        {
            get => Model.Name;
            set
            {
                Model.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public ObservableCollection<FloorPlanTableViewModel> Items { get; }
    }
}
