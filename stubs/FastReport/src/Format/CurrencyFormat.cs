// Stand-in for FastReport's CurrencyFormat: formats a value as an amount of money.
namespace FastReport.Format
{
    public class CurrencyFormat : FormatBase
    {
        public bool UseLocale { get; set; } = true;

        public string CurrencySymbol { get; set; }

        public string DecimalSeparator { get; set; }

        public string GroupSeparator { get; set; }

        public int NegativePattern { get; set; }

        public int PositivePattern { get; set; }

        public int DecimalDigits { get; set; }
    }
}
