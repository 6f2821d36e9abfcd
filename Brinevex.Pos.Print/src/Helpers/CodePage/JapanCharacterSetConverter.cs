/*
 * Turns every yen sign into a backslash, the code the Japan code page uses for it, and copies all
 * other characters unchanged; input must not be null.
 */
namespace Brinevex.Pos.Print.Helpers.CodePage
{
    /// <summary>
    /// Converter for JAPAN CodePage
    /// </summary>
    internal class JapanCharacterSetConverter : ICharacterSetConverter
    {
        public string Convert(string input)
        {
            char[] inputArr = input.ToCharArray();
            for (int i = 0; i < inputArr.Length; i++)
            {
                if(inputArr[i] == '¥')
                {
                    inputArr[i] = '\\';
                }
            }
            return new string(inputArr);
        }
    }
}
