/*
 * An email settings page plugin whose display name comes from a translation lookup, ordered by
 * DisplayIndex 10. Save passes through to the view model, and Close and Initialize do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Email.Reporting.ViewModels;
using Brinevex.Pos.ViewModels;

namespace Brinevex.Pos.Email.Reporting.Views
{
    [Region("EmailSettings")]
    [MinVersion(EmailReportingModule.Version)]
    public partial class Settings : UserControl, IEmbeddedSettingsPlugin
    {
        public Settings()
        {
            InitializeComponent();
        }

        public string DisplayName => TranslationService.GetTranslation(i.a(15605));

        public int DisplayIndex => 10;

        public void Close()
        {
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Returns true whenever ViewModel.Save returns; an exception from it propagates to the
        /// caller.
        /// </summary>
        public bool Save()
        {
            ViewModel.Save();

            return true;
        }
    }
}
