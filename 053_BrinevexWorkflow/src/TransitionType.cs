namespace Brinevex.Workflow
{
    /// <summary>
    /// Transition type.
    /// </summary>
    public enum TransitionType
    {
        /// <summary>
        /// Default transition.
        /// </summary>
        DefaultTransition,
        /// <summary>
        /// Success transition.
        /// </summary>
        SuccessTransition,
        /// <summary>
        /// Error transition.
        /// </summary>
        ErrorTransition,
        /// <summary>
        /// Parallel transition.
        /// </summary>
        ParallelTransition,
        Alternate,
        Back,
        Backward,
        Break,
        Cancel,
        Exit,
        Forward,
        Negative,
        Next,
        Positive,
        Revert
    }
}
