/*
 * Backing view model for the customer display settings page. It edits the object returned by
 * cloning the shared Config, so the service keeps reading the shared instance while fields change.
 * It offers the lists that the port setting pickers need, and three commands: test the unsaved
 * settings, toggle the advanced section, and reset the port settings. Save writes the edited
 * object and reloads the configuration.
 */
using Brinevex.Common.Logging;
using Brinevex.Pos.Common;
using Brinevex.Pos.CustomerDisplay;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.IO.Ports;
using Brinevex.Pos.Facade.Services;
using System.Text.RegularExpressions;

namespace Brinevex.Pos.CustomerDisplay.ViewModels
{
    public class CustomerDisplaySettingsViewModel : ViewModelBase
    {
        private IEnumerable<string> _ports;
        private bool _areAdvancedSettingsVisible;

        private static ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public RelayCommand TestCommand { get; set; }
        public RelayCommand ToggleAdvancedSettings { get; set; }

        public RelayCommand ResetToDefaults { get; set; }

        public List<int> BaudRates { get; } = new List<int>
        {
            110,
            300,
            600,
            1200,
            2400,
            4800,
            9600,
            14400,
            19200,
            38400,
            57600,
            115200,
            128000,
            256000
        };

        public List<int> DataBitsValues { get; } = new List<int>
        {
            5,
            6,
            7,
            8
        };

        /// <summary>
        /// Only three stop bit choices are offered, with display labels given explicitly;
        /// StopBits.None is not listed.
        /// </summary>
        public List<EnumViewModel> StopBitsValues { get; } = new List<EnumViewModel>
        {
           new EnumViewModel(StopBits.One, "1"),
           new EnumViewModel(StopBits.OnePointFive, "1.5"),
           new EnumViewModel(StopBits.Two, "2")
        };

        /// <summary>
        /// Builds one entry per Handshake member, with friendly labels for the four known values.
        /// Any other member falls back to the label derived in EnumViewModel.
        /// </summary>
        public List<EnumViewModel> HandshakeValues { get; } = Enum.GetValues(typeof(Handshake)).Cast<Handshake>().Select(x =>
        {
            switch (x)
            {
                case Handshake.None: return new EnumViewModel(x, "None");
                case Handshake.XOnXOff: return new EnumViewModel(x, "Xon/Xoff");
                case Handshake.RequestToSend: return new EnumViewModel(x, "Hardware");
                case Handshake.RequestToSendXOnXOff: return new EnumViewModel(x, "Hardware and Xon/Xoff");
                default: return new EnumViewModel(x);
            }
        }).ToList();

        public List<Parity> ParityValues { get; } = Enum.GetValues(typeof(Parity)).Cast<Parity>().ToList();
            

        public CustomerDisplaySettingsViewModel()
        {
            // In design mode no config is loaded and the commands stay null.
            if (!IsInDesignMode)
            {
                this.Config = Brinevex.Pos.Core.Configuration<Config>.Instance.Clone() as Config;

                TestCommand = new RelayCommand((x) => OnTest());
                ToggleAdvancedSettings = new RelayCommand((x) => AreAdvancedSettingsVisible = !AreAdvancedSettingsVisible);
                ResetToDefaults = new RelayCommand((x) => ResetPortSettingsToDefaults());
            }
        }

        /// <summary>
        /// These values match the initializers in Config, whose Parity and Handshake defaults are
        /// None as enum zero values. PortName and CharactersPerLine are left unchanged.
        /// </summary>
        private void ResetPortSettingsToDefaults()
        {
            Config.Handshake = Handshake.None;
            Config.DataBits = 8;
            Config.StopBits = StopBits.One;
            Config.Parity = Parity.None;
            Config.BaudRate = 9600;

            // Raises a change for the whole Config property so bindings to its members re-read the
            // new values.
            OnPropertyChanged("Config");
        }

        /// <summary>
        /// Passes the unsaved clone so the user can try settings before saving. DisplayInternal
        /// does not catch errors itself, so port failures surface here as a notification.
        /// </summary>
        private void OnTest()
        {
            try
            {
                BrinevexContainer.Resolve<ICustomerDisplayService>().Test(this.Config);
            }
            catch(Exception ex)
            {
                logger.Error(ex);

                ShowNotification(ex.Message?.Trim(), NotificationMessageType.Error);
            }
        }

        public Config Config { get; }

        /// <summary>
        /// The port list is read once on first access and cached, so ports added later appear only
        /// in a new view model.
        /// </summary>
        public IEnumerable<string> ComPorts
        {
            get
            {
                if (_ports == null)
                {
                    _ports = SerialPort.GetPortNames();
                }

                return _ports;
            }
        }

        public bool AreAdvancedSettingsVisible
        {
            get
            {
                return _areAdvancedSettingsVisible;
            }
            set
            {
                _areAdvancedSettingsVisible = value;

                OnPropertyChanged("AreAdvancedSettingsVisible");
            }
        }

        public void Save()
        {
            Config.Save();
            Config.Reload();
        }

        /// <summary>
        /// Pairs an enum value with the text shown for it in a picker; ToString returns that text
        /// so plain item rendering shows the label.
        /// </summary>
        public class EnumViewModel
        {
            public EnumViewModel(object value) : this(value, null)
            {

            }

            public EnumViewModel(object value, string displayName)
            {
                this.Value = value;

                // With no label given, a space is put before each capital and the result trimmed,
                // e.g. "RequestToSend" becomes " Request To Send" and then "Request To Send".
                this.DisplayName = displayName ?? Regex.Replace(value.ToString(), "([A-Z])", " $1", RegexOptions.Compiled).Trim();
            }

            public string DisplayName { get; set; }

            public override string ToString()
            {
                return DisplayName;
            }

            public object Value { get; set; }
        }
    }
}
