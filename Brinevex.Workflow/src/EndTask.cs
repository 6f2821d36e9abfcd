namespace Brinevex.Workflow
{
    public class EndTask : Task
    {
        /// <summary>
        /// Executes this task.
        /// </summary>
        public override void Execute()
        {
            // Passes this task so the context knows which end was reached.
            Context.End(this);
        }
    }
}
