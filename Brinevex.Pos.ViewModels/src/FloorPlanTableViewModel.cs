using Brinevex.Pos.Core.Models;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// A table on a floor plan with the state of its order: occupied, by whom, and its total.
    /// </summary>
    public class FloorPlanTableViewModel : ViewModelBase
    {
        private bool _isOccupied;
        private bool _isOwner;
        private decimal _total;

        public FloorPlanTableViewModel(FloorPlanTable table)
        {
            Model = table;
        }

        public FloorPlanTable Model { get; }

        /// <summary>
        /// Also the number of the table's order.
        /// </summary>
        public string Name
        {
            get => Model.Name;
            set
            {
                Model.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public double X
        {
            get => Model.X;
            set
            {
                Model.X = value;
                OnPropertyChanged(nameof(X));
            }
        }

        public double Y
        {
            get => Model.Y;
            set
            {
                Model.Y = value;
                OnPropertyChanged(nameof(Y));
            }
        }

        public double Width => Model.Width;

        public double Height => Model.Height;

        public bool IsOccupied
        {
            get => _isOccupied;
            set
            {
                _isOccupied = value;
                OnPropertyChanged(nameof(IsOccupied));
                OnPropertyChanged(nameof(IsOccupiedByOtherUser));
            }
        }

        /// <summary>
        /// The table's order belongs to the user of the floor plans.
        /// </summary>
        public bool IsOwner
        {
            get => _isOwner;
            set
            {
                _isOwner = value;
                OnPropertyChanged(nameof(IsOwner));
                OnPropertyChanged(nameof(IsOccupiedByOtherUser));
            }
        }

        public bool IsOccupiedByOtherUser => IsOccupied && !IsOwner;

        public decimal Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(nameof(Total));
            }
        }
    }
}
