/*
 * The first-run pages call into the running workflow through Next, Back and Cancel, while the
 * choice properties write straight into the shared application settings and save them on every
 * change, not at the end. Each pair of boolean properties reads one setting and acts only on true,
 * so a page can bind them to two radio buttons.
 */
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brinevex.Pos.ViewModels
{
    /// <summary>
    /// View model of the first-run pages: moves through the onboarding workflow and keeps the
    /// language, layout and price display chosen there in the application settings.
    /// </summary>
    public class OnboardingViewModel : WorkflowViewModel
    {
        public OnboardingViewModel()
        {
            Next = new RelayCommand(x => OnContinue());
            Back = new RelayCommand(x => OnContinue("Back"));
            Cancel = new RelayCommand(x => OnAbort());
        }

        public RelayCommand Next { get; }

        public RelayCommand Back { get; }

        public RelayCommand Cancel { get; }

        /// <summary>
        /// Languages with a translation file in the Lang folder.
        /// </summary>
        public IEnumerable<string> Languages
        {
            get
            {
                // Read again on every access. A missing folder gives an empty list, and a file
                // such as "de.lang" is listed as "de", sorted by name.
                var folder = Path.Combine(ApplicationData.Instance.RootDirectory, "Lang");

                return Directory.Exists(folder)
                    ? Directory.GetFiles(folder, "*.lang").Select(Path.GetFileNameWithoutExtension).OrderBy(x => x).ToList()
                    : new List<string>();
            }
        }

        public string Language
        {
            get => ApplicationData.Instance.Language;
            set
            {
                // Translations switch at once and the choice is saved immediately, so it stays
                // even if the pages are then cancelled.
                ApplicationData.Instance.Language = value;
                TranslationService.Language = value;
                ApplicationData.Instance.Save();
                OnPropertyChanged(nameof(Language));
            }
        }

        public bool IsTouchScreenLayout
        {
            get => ApplicationData.Instance.Layout == MainWindowLayout.TouchScreen;
            // The false sent by the unchecked radio button is ignored; only the checked one
            // changes the layout.
            set { if (value) SetLayout(MainWindowLayout.TouchScreen); }
        }

        public bool IsKeyboardLayout
        {
            get => ApplicationData.Instance.Layout == MainWindowLayout.Keyboard;
            set { if (value) SetLayout(MainWindowLayout.Keyboard); }
        }

        public bool IsTaxInclusivePrice
        {
            get => ApplicationData.Instance.UseTaxInclusiveSalesPrice;
            set { if (value) SetTaxInclusivePrice(true); }
        }

        public bool IsTaxExclusivePrice
        {
            // The negation of the same flag, so this pair never reads true together.
            get => !ApplicationData.Instance.UseTaxInclusiveSalesPrice;
            set { if (value) SetTaxInclusivePrice(false); }
        }

        private void SetTaxInclusivePrice(bool isTaxInclusive)
        {
            ApplicationData.Instance.UseTaxInclusiveSalesPrice = isTaxInclusive;
            ApplicationData.Instance.Save();
            // Both names are raised because one flag backs both properties; otherwise the partner
            // button would keep its old state.
            OnPropertyChanged(nameof(IsTaxInclusivePrice));
            OnPropertyChanged(nameof(IsTaxExclusivePrice));
        }

        private void SetLayout(MainWindowLayout layout)
        {
            ApplicationData.Instance.Layout = layout;
            ApplicationData.Instance.Save();
            OnPropertyChanged(nameof(IsTouchScreenLayout));
            OnPropertyChanged(nameof(IsKeyboardLayout));
        }
    }
}
