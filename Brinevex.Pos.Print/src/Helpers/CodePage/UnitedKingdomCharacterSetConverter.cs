/*
 * Replaces the pound sign with '#', the code the United Kingdom code page uses for it, so '£4'
 * becomes '#4'. Every other character, including '$' and '@', is returned unchanged. Input must
 * not be null.
 */
namespace Brinevex.Pos.Print.Helpers.CodePage
{
    /// <summary>
    /// Converter for UNITEDKINGDOM CodePage
    /// </summary>
    internal class UnitedKingdomCharacterSetConverter : ICharacterSetConverter
    {
        public string Convert(string input)
        {
            char[] inputArr = input.ToCharArray();
            for (int i = 0; i < inputArr.Length; i++)
            {
                switch (inputArr[i])
                {
                    case '$':
                        inputArr[i] = '$';
                        break;
                    case '@':
                        inputArr[i] = '@';
                        break;
                    case '£':
                        inputArr[i] = '#';
                        break;
                }
            }
            return new string(inputArr);
        }
    }
}
