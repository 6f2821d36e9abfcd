/*
 * Maps the German umlauts and ß onto the ASCII codes that the Germany code page uses for them, one
 * char at a time into a copy, so 'Ärger' becomes '[rger'. Any other character, including one that
 * already equals a target such as '{', passes through unchanged. Input must not be null.
 */
namespace Brinevex.Pos.Print.Helpers.CodePage
{
    /// <summary>
    /// Converter for Germany CodePage
    /// </summary>
    internal class GermanCharacterSetConverter : ICharacterSetConverter
    {
        public string Convert(string input)
        {
            char[] inputArr = input.ToCharArray();
            for (int i = 0; i < inputArr.Length; i++)
            {
                switch (inputArr[i])
                {
                    case 'Ä':
                        inputArr[i] = '[';
                        break;
                    case 'Ö':
                        inputArr[i] = '\\';
                        break;
                    case 'Ü':
                        inputArr[i] = ']';
                        break;
                    // Each lowercase umlaut takes the code 0x20 above its capital's: 'Ä' is '[' at
                    // 0x5B and 'ä' is '{' at 0x7B.
                    case 'ä':
                        inputArr[i] = '{';
                        break;
                    case 'ö':
                        inputArr[i] = '|';
                        break;
                    case 'ü':
                        inputArr[i] = '}';
                        break;
                    case 'ß':
                        inputArr[i] = '~';
                        break;
                }
            }
            return new string(inputArr);
        }
    }
}
