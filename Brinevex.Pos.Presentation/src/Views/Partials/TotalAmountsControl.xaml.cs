/*
 * Shows a tax summary's totals in a user control whose inner content binds to the control's own
 * Summary, ShowTaxBreakdown and IsValid properties. Setting Summary also writes the discount
 * amount into a text box from code.
 */
using Brinevex.Pos.Core.Models;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Pos.Presentation.Views.Partials
{
    public partial class TotalAmountsControl : UserControl
    {
        public static readonly DependencyProperty SummaryProperty =
            DependencyProperty.Register("Summary", typeof(TaxSummary), typeof(TotalAmountsControl),
                new PropertyMetadata(null, OnSummaryChanged));

        /// <summary>
        /// Registered without metadata, so it defaults to false.
        /// </summary>
        public static readonly DependencyProperty ShowTaxBreakdownProperty =
            DependencyProperty.Register("ShowTaxBreakdown", typeof(bool), typeof(TotalAmountsControl));

        /// <summary>
        /// Defaults to true until a binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(TotalAmountsControl), 
                new PropertyMetadata(true));

        public TotalAmountsControl()
        {
            InitializeComponent();

            (Content as FrameworkElement).DataContext = this;
        }

        /// <summary>
        /// The discount is what the items came to before their discounts less the total.
        /// </summary>
        private static void OnSummaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null summary clears the text; otherwise, e.g., 1250 before discount and 1000 total
            // shows 250.00 with two decimals.
            var summary = e.NewValue as TaxSummary;

            ((TotalAmountsControl)d).tbDiscountAmount.Text = summary == null ? null : (summary.TotalBeforeDiscount - summary.Total).ToString("N2");
        }

        public TaxSummary Summary
        {
            get => (TaxSummary)GetValue(SummaryProperty);
            set => SetValue(SummaryProperty, value);
        }

        public bool ShowTaxBreakdown
        {
            get => (bool)GetValue(ShowTaxBreakdownProperty);
            set => SetValue(ShowTaxBreakdownProperty, value);
        }

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }
    }
}
