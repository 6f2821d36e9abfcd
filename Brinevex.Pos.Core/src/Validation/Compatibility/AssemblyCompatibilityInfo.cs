/*
 * One manifest entry: the assembly name, its path relative to the root directory, and its minimum
 * file version.
 */
namespace Brinevex.Pos.Core.Validation.Compatibility
{
    public class AssemblyCompatibilityInfo
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public string MinVersion { get; set; }

        public override string ToString()
        {
            return $"{Name} {MinVersion}";
        }
    }
}
