/*
 * Modal dialog that shows the date of birth a customer must have been born on or before to be a
 * given age, binding its XAML to itself, and returns a true dialog result when confirmed.
 */
using Brinevex.Pos.Presentation.Views.Dialogs;
using System;
using System.Windows;

namespace Brinevex.Pos.Management.Products.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for AgeRestrictionDialog.xaml
    /// </summary>
    public partial class AgeRestrictionDialog : ModalDialog
    {
        #region Properties
        public override bool AllowBackdrop => false;

        public string DateOfBirth { get; }

        public int Age { get; }

        #endregion

        public AgeRestrictionDialog(int age)
        {
            InitializeComponent();

            // Computed before the DataContext assignment because these get-only properties raise
            // no change notification. For example, an age of 18 gives today's date eighteen years
            // back, in the current culture's short date format.
            DateOfBirth = DateTime.Today.AddYears(-age).ToShortDateString();
            Age = age;

            (Content as FrameworkElement).DataContext = this;
        }

        private void OnConfirm(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult on a window opened with ShowDialog closes it, and
            // ShowDialog then returns true.
            DialogResult = true;
        }
    }
}
