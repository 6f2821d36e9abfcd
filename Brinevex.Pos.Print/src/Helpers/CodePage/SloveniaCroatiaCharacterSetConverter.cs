/*
 * Maps the Slovene and Croatian letters Ž Š Đ Ć Č and their lowercase forms onto the ASCII codes
 * used for them under that code page, working on a char copy so the input string stays untouched.
 * Each letter must be a single precomposed char, so 'Čaša' becomes '^a{a'. Input must not be null.
 */
namespace Brinevex.Pos.Print.Helpers.CodePage
{
    /// <summary>
    /// Converter for SLOVENIACROATIA CodePage
    /// </summary>
    internal class SloveniaCroatiaCharacterSetConverter : ICharacterSetConverter
    {
        public string Convert(string input)
        {
            char[] inputArr = input.ToCharArray();
            for (int i = 0; i < inputArr.Length; i++)
            {
                switch (inputArr[i])
                {
                    case 'Ž':
                        inputArr[i] = '@';
                        break;
                    case 'Š':
                        inputArr[i] = '[';
                        break;
                    case 'Đ':
                        inputArr[i] = '\\';
                        break;
                    case 'Ć':
                        inputArr[i] = ']';
                        break;
                    case 'Č':
                        inputArr[i] = '^';
                        break;
                    // Each lowercase letter takes the code 0x20 above its capital's, mirroring
                    // ASCII case: 'Ž' is '@' at 0x40 and 'ž' is '`' at 0x60.
                    case 'ž':
                        inputArr[i] = '`';
                        break;
                    case 'š':
                        inputArr[i] = '{';
                        break;
                    case 'đ':
                        inputArr[i] = '|';
                        break;
                    case 'ć':
                        inputArr[i] = '}';
                        break;
                    case 'č':
                        inputArr[i] = '~';
                        break;
                }
            }
            return new string(inputArr);
        }
    }
}
