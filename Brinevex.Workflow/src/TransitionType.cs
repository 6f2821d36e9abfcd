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
        /// <summary>
        /// Alternate transition.
        /// </summary>
        Alternate,
        /// <summary>
        /// Back transition.
        /// </summary>
        Back,
        /// <summary>
        /// Backward transition.
        /// </summary>
        Backward,
        /// <summary>
        /// Break transition.
        /// </summary>
        Break,
        /// <summary>
        /// Cancel transition.
        /// </summary>
        Cancel,
        /// <summary>
        /// Exit transition.
        /// </summary>
        Exit,
        /// <summary>
        /// Forward transition.
        /// </summary>
        Forward,
        /// <summary>
        /// Negative transition.
        /// </summary>
        Negative,
        /// <summary>
        /// Next transition.
        /// </summary>
        Next,
        /// <summary>
        /// Positive transition.
        /// </summary>
        Positive,
        /// <summary>
        /// Revert transition.
        /// </summary>
        Revert
    }
}
