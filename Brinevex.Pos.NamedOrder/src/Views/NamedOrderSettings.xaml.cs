/*
 * A settings panel that loads three order-naming flags from Config, binds to itself, and on Save
 * writes the flags back and persists them. The setters keep one rule: requiring a name also turns
 * on automatic requests. They also raise change notifications for IsAutoShowToggleEnabled, the
 * derived flag that decides whether the automatic-request toggle can be used.
 */
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Windows.Controls;

namespace Brinevex.Pos.NamedOrder.Views
{
    /// <summary>
    /// Interaction logic for NamedOrderSettings.xaml
    /// </summary>
    [Region("Settings.Order")]
    public partial class NamedOrderSettings : UserControl, ISettingsPartialPlugin, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isOrderNameEnabled;
        private bool _isOrderNameRequired;
        private bool _requestOrderName;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public NamedOrderSettings()
        {
            InitializeComponent();

            // These values go through the setters, so the required-name rule also runs while
            // loading. RequestOrderName is assigned last, so it ends up with its stored value.
            this.IsOrderNameEnabled = Configuration<Config>.Instance.IsEnabled;
            this.IsOrderNameRequired = Configuration<Config>.Instance.IsRequired;
            this.RequestOrderName = Configuration<Config>.Instance.RequestOrderNameAutomatically;

            // Bindings attach only once DataContext is set, so they read the values already loaded
            // above.
            this.DataContext = this;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region ISettingsPlugin implementation
        /// <summary>
        /// There is nothing to prepare here, because the constructor already loaded every value.
        /// </summary>
        public void Initialize()
        {
           
        }

        /// <summary>
        /// The three values are copied into Config before one Save call persists them together.
        /// This method returns true unconditionally.
        /// </summary>
        public bool Save()
        {
            Configuration<Config>.Instance.IsEnabled = this.IsOrderNameEnabled;
            Configuration<Config>.Instance.IsRequired = this.IsOrderNameRequired;
            Configuration<Config>.Instance.RequestOrderNameAutomatically = this.RequestOrderName;

            Configuration<Config>.Instance.Save();

            return true;
        }

        public void Close()
        {
        }
        #endregion

        public bool IsOrderNameEnabled
        {
            get
            {
                return _isOrderNameEnabled;
            }
            set
            {
                _isOrderNameEnabled = value;

                // Turning naming on or off changes whether the automatic-request toggle can be
                // used.
                OnPropertyChanged(nameof(IsAutoShowToggleEnabled));
            }
        }
        public bool IsOrderNameRequired
        {
            get
            {
                return _isOrderNameRequired;
            }
            set
            {
                _isOrderNameRequired = value;

                // A required name implies an automatic request. Setting RequestOrderName raises
                // both notifications, so returning here avoids raising the toggle notification
                // twice.
                if(value)
                {
                    RequestOrderName = true;
                    return;
                }

                OnPropertyChanged(nameof(IsAutoShowToggleEnabled));
            }
        }

        public bool RequestOrderName
        {
            get
            {
                return _requestOrderName;
            }
            set
            {
                _requestOrderName = value;

                OnPropertyChanged(nameof(RequestOrderName));
                OnPropertyChanged(nameof(IsAutoShowToggleEnabled));
            }
        }

        /// <summary>
        /// For example, enabled and not required gives true. If required is switched on, the result
        /// becomes false and RequestOrderName is forced to true.
        /// </summary>
        public bool IsAutoShowToggleEnabled => IsOrderNameEnabled && !IsOrderNameRequired;
    }
}
