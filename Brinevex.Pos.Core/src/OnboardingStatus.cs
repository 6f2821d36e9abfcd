/*
 * NotCompleted is zero, so an unset status reads as not completed.
 */
namespace Brinevex.Pos.Core
{
    public enum OnboardingStatus
    {
        NotCompleted = 0,
        Skipped,
        Completed
    }
}
