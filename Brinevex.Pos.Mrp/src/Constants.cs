/*
 * Holds the minimum version string that this module's MinVersion attributes reference.
 */
namespace Brinevex.Pos.Mrp
{
    public class Constants
    {
        public const string MIN_VERSION = "1.39.0.0";
    }
}
