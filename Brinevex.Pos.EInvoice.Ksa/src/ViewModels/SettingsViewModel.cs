/*
 * Backs a QR-code settings screen by editing a private clone of the shared Config, so changes stay
 * out of the live configuration until Save runs. QRCodeSize and SelectedPosition write straight
 * into that clone and raise change notifications for bound controls. Positions lists one entry per
 * QrCodePosition value, and SelectedPosition is resolved against that cached list.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using Brinevex.Pos.Core;
using FastReport.Utils;

namespace Brinevex.Pos.EInvoice.Ksa.ViewModels
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        private List<PositionViewModel> _positions;
        private PositionViewModel _selectedPosition;

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsViewModel()
        {
            // Reads the default of the WPF design-mode property; when it is true, Config stays
            // null, and QRCodeSize then falls back to 50 and ignores writes.
            if (!(bool)DependencyPropertyDescriptor.FromProperty(System.ComponentModel.DesignerProperties.IsInDesignModeProperty, typeof(System.Windows.DependencyObject)).Metadata.DefaultValue)
            {
                // Edits go to this clone only, so a discarded screen leaves the shared instance
                // untouched.
                this.Config = Configuration<Config>.Instance.Clone() as Config;
            }
        }

        public Config Config { get; private set; }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Save()
        {
            // The clone is written first and the shared instance is then reloaded, so it picks up
            // the saved values.
            Config.Save();

            Configuration<Config>.Instance.Reload();
        }


        public int QRCodeSize
        {
            // For example, with MaxWidth 80 this returns 80; with no Config it returns 50.
            get => Config?.MaxWidth ?? 50;
            set
            {
                if (Config != null)
                {
                    Config.MaxWidth = value;

                    OnPropertyChanged("QRCodeSize");
                    // ExampleWidth is derived from QRCodeSize, so bound previews need their own
                    // notification.
                    OnPropertyChanged("ExampleWidth");
                }
            }
        }

        public float ExampleWidth
        {
            // Scales the size by FastReport's millimetre unit factor; for example, 50 gives 50 ×
            // Units.Millimeters.
            get => QRCodeSize * Units.Millimeters;
        }

        public PositionViewModel SelectedPosition
        {
            get
            {
                if (_selectedPosition == null)
                {
                    // Resolved lazily from the Positions list; First throws if no entry matches
                    // the configured position.
                    _selectedPosition = Positions.First(x => x.Position == this.Config.QrCodePosition);
                }

                return _selectedPosition;
            }
            set
            {
                _selectedPosition = value;

                this.Config.QrCodePosition = value.Position;

                OnPropertyChanged("SelectedPosition");
            }
        }

        public List<PositionViewModel> Positions
        {
            get
            {
                if (_positions == null)
                {
                    // Built once and cached, so the selection and the list share the same
                    // PositionViewModel instances.
                    _positions = Enum.GetValues(typeof(QrCodePosition)).Cast<QrCodePosition>().Select(x => new PositionViewModel(x)).ToList();
                }

                return _positions;
            }
        }

        public class PositionViewModel
        {
            public PositionViewModel(QrCodePosition position)
            {
                Position = position;
                DisplayName = Brinevex.Common.Text.TranslationService.GetTranslation($"EInvoice.Settings.Invoice.QRCode.Position.{position}");
            }

            public QrCodePosition Position { get; }
            public string DisplayName { get; }
        }
    }
}
