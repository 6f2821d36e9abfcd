/*
 * Maps an InternationalCharacterSet value to the converter that rewrites text for that printer
 * character set. Each call builds a new converter instance.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Print.Helpers.CodePage;

namespace Brinevex.Pos.Print
{
    public class CharacterSetConverterFactory
    {
        public static ICharacterSetConverter GetConverter(InternationalCharacterSet characterSet)
        {
            switch (characterSet)
            {
                case InternationalCharacterSet.UK:
                    return new UnitedKingdomCharacterSetConverter();
                case InternationalCharacterSet.France:
                    return new FranceCharacterSetConverter();
                case InternationalCharacterSet.Germany:
                    return new GermanCharacterSetConverter();
                case InternationalCharacterSet.Japan:
                    return new JapanCharacterSetConverter();
                case InternationalCharacterSet.SloveniaCroatia:
                    return new SloveniaCroatiaCharacterSetConverter();
                // Any set without a converter, including the default one, yields null;
                // GenericTextPrinter checks for null and then sends the text unconverted, still
                // prefixed with the character set command.
                default:
                    return null;
            }
        }
    }
}
