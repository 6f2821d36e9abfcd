/*
 * Exposes an onboarding page's navigation settings as WPF dependency properties, so a host page
 * can bind next, back and cancel commands and whether going back is allowed. Each CLR wrapper only
 * passes through GetValue and SetValue, so bindings and code share one value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brinevex.Pos.Presentation.Views.Bootstrap.Onboarding
{
	public partial class OnboardingNavigation : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the command is null until set or bound, as are the back
        /// and cancel commands. The registered name must match the wrapper property's name.
        /// </summary>
        public static readonly DependencyProperty NextCommandProperty = DependencyProperty.Register("NextCommand", typeof(ICommand), typeof(OnboardingNavigation));

        public bool CanGoBack
        {
            // The cast cannot fail because the property is registered as bool.
            get { return (bool)GetValue(CanGoBackProperty); }
            set { SetValue(CanGoBackProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so going back stays enabled unless a page sets it false.
        /// </summary>
        public static readonly DependencyProperty CanGoBackProperty = DependencyProperty.Register("CanGoBack", typeof(bool), typeof(OnboardingNavigation), new PropertyMetadata(true));

        public static readonly DependencyProperty BackCommandProperty = DependencyProperty.Register("BackCommand", typeof(ICommand), typeof(OnboardingNavigation));

        /// <summary>
        /// Leaves the onboarding through its "Cancel" transition; it is then stored as skipped.
        /// </summary>
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(OnboardingNavigation));

        public OnboardingNavigation()
        {
            // Loads the XAML markup.
            InitializeComponent();
        }

        public ICommand NextCommand
        {
            get
            {
                return (ICommand)GetValue(NextCommandProperty);
            }
            set
            {
                SetValue(NextCommandProperty, value);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return (ICommand)GetValue(BackCommandProperty);
            }
            set
            {
                SetValue(BackCommandProperty, value);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
            set
            {
                SetValue(CancelCommandProperty, value);
            }
        }
    }
}
