/*
 * Outcome of one check. IsCompatible starts true, so unlisted files pass.
 */
namespace Brinevex.Pos.Core.Validation.Compatibility
{
    public class AssemblyCompatibilityResult
    {
        public AssemblyCompatibilityInfo CompatibilityInfo { get; set; }

        public bool IsCompatible { get; set; } = true;
    }
}
