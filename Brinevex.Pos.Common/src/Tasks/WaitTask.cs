/*
 * Execute only starts a one-shot timer and returns; the timer's Elapsed handler later detaches
 * itself, disposes the timer and chooses the transition, on a thread-pool thread rather than the
 * caller's.
 */
using Brinevex.Workflow;
using System.Timers;

namespace Brinevex.Pos.Common.Tasks
{
    /// <summary>
    /// Waits "Duration" milliseconds before transitioning; a missing, invalid or non-positive value
    /// continues at once.
    /// </summary>
    public class WaitTask : Task
    {
        private const string DURATION_VARIABLE_NAME = "Duration";

        public override void Execute()
        {
            int duration = 0;

            if (int.TryParse(GetVariable<string>(DURATION_VARIABLE_NAME), out duration) && duration > 0)
            {
                // start timer
                var timer = new Timer(duration);

                // Without this, the timer would fire every duration and call ChooseTransition
                // again each time.
                timer.AutoReset = false;
                timer.Elapsed += OnTimerElapsed;
                timer.Start();
            }
            else
            {
                ChooseTransition();
            }
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ((Timer)sender).Elapsed -= OnTimerElapsed;
            ((Timer)sender).Dispose();

            ChooseTransition();
        }
    }
}
