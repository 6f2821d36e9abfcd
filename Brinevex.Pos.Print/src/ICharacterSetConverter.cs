/*
 * Declares one method that maps an input string to a converted string.
 */
namespace Brinevex.Pos.Print
{
    public interface ICharacterSetConverter
    {
        string Convert(string input);
    }
}
