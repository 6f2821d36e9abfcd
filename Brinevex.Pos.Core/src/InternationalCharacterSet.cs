/*
 * International character sets numbered from 0 to 17, with None set to -1 so it stays apart from
 * the zero value. The default of this enum is therefore USA, not None.
 */
namespace Brinevex.Pos.Core
{
    public enum InternationalCharacterSet
    {
        None = -1,  // No overriden chars
        USA = 0,
        France = 1,
        Germany = 2,
        UK = 3,
        DenmarkI = 4,
        Sweden = 5,
        Italy = 6,
        SpainI = 7,
        Japan = 8,
        Norway = 9,
        DenmarkII = 10,
        SpainII = 11,
        LatinAmerica = 12,
        Korea = 13,
        SloveniaCroatia = 14,
        China = 15,
        Vietnam = 16,
        Arabia = 17
    }
}
