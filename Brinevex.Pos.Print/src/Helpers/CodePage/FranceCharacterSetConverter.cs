/*
 * Replaces five lowercase accented French letters with the ASCII punctuation codes the France code
 * page uses for them, working on a char copy and leaving every other character as it is. Matching
 * is exact per char, so uppercase forms and letters written as a base letter plus a combining
 * accent are not converted. Input must not be null.
 */
namespace Brinevex.Pos.Print.Helpers.CodePage
{
    /// <summary>
    /// Converter for FRANCE CodePage
    /// </summary>
    internal class FranceCharacterSetConverter : ICharacterSetConverter
    {
        public string Convert(string input)
        {
            char[] inputArr = input.ToCharArray();
            for (int i = 0; i < inputArr.Length; i++)
            {
                switch (inputArr[i])
                {
                    case 'à':
                        inputArr[i] = '@';
                        break;
                    case 'ç':
                        inputArr[i] = '\\';
                        break;
                    case 'é':
                        inputArr[i] = '{';
                        break;
                    case 'ù':
                        inputArr[i] = '|';
                        break;
                    case 'è':
                        inputArr[i] = '}';
                        break;
                }
            }
            return new string(inputArr);
        }
    }
}
