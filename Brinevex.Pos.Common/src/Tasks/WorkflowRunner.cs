/*
 * Starts another workflow, named by this task's "Workflow" variable, after copying variables into
 * it from the current context. The workflow goes to the executor with "Error" as its error
 * transition, and Execute chooses no transition itself. Lookup, copying and running are virtual,
 * so subclasses can change each step.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Workflow;
using Brinevex.Workflow.Exceptions;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class WorkflowRunner : BrinevexWorkflowTask
    {
        private const string WORKFLOW_NAME_VARIABLE_KEY = "Workflow";
        private const string VARIABLES_TO_COPY_VARIABLE_KEY = "Variables";

        private string _workflowName;

        protected string WorkflowName
        {
            get
            {
                // A null or empty name, including one set through the setter, falls back to the
                // task variable.
                if (string.IsNullOrEmpty(_workflowName))
                {
                    _workflowName = GetVariable<string>(WORKFLOW_NAME_VARIABLE_KEY);
                }

                return _workflowName;
            }
            set
            {
                _workflowName = value;
            }
        }

        protected virtual void CopyVariables(WorkflowContext workflow)
        {
            // The check for the "Variables" task variable ignores case.
            if (Variables.Any(x => x.Name.Equals(VARIABLES_TO_COPY_VARIABLE_KEY, System.StringComparison.OrdinalIgnoreCase)))
            {
                // The list is split on commas, semicolons or pipes without trimming. For example,
                // "Item;Order" copies Item and Order, but "Item, Order" looks up " Order".
                var varNames = GetVariable<string>(VARIABLES_TO_COPY_VARIABLE_KEY).Split(',', ';', '|');

                foreach (var varName in varNames)
                {
                    workflow.SetVariable(varName, Context.GetVariable(varName));
                }
            }
            else
            {
                // Copy all variables
                foreach (var var in Context.Variables)
                {
                    workflow.Variables.Add(var);
                }
            }
        }

        protected virtual WorkflowContext GetWorkflow()
        {
            return WorkflowManager.GetInstance(WorkflowName);
        }

        protected virtual void RunWorkflow(WorkflowContext workflow)
        {
            BrinevexContainer.Resolve<WorkflowExecutor>().Execute(new WorkflowExecutorPayload(workflow)
            {
                ErrorTransitionName = "Error"
            });
        }

        public override void Execute()
        {
            if (string.IsNullOrEmpty(WorkflowName))
            {
                // Thrown before any workflow is looked up, so nothing runs without a name.
                throw new VariableNotFoundException("WorkflowName");
            }

            WorkflowContext workflow = GetWorkflow();
            
            CopyVariables(workflow);

            RunWorkflow(workflow);
        }

        public override bool AcceptsBack
        {
            get { return false; }
        }
    }
}
