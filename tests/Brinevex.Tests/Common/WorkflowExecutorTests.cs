/*
 * Builds two workflow files in a fresh temporary folder, loads them with WorkflowManager and runs
 * the parent through a WorkflowExecutor, collecting each context that reports completion. The
 * parent's first task is WorkflowRunner, which runs the child. The child's one task, CountTask,
 * counts and then ends or aborts by the Fail variable. Count tells which workflow ran a CountTask,
 * and IsCanceled tells how each one ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Common;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Common
{
    public class CountTask : Task
    {
        public override void Execute()
        {
            // The parent's Count of 0 in the first test shows that an unset Count reads as 0, so
            // the first run stores 1.
            Context.SetVariable("Count", Context.GetVariable<int>("Count") + 1);
            // Fail picks the task's exit: true takes the ErrorTransition, false the
            // SuccessTransition.
            ChooseTransition(Context.GetVariable<bool>("Fail") ? TransitionType.ErrorTransition : TransitionType.SuccessTransition);
        }
    }

    public class WorkflowExecutorTests
    {
        static string Id() => Guid.NewGuid().ToString();

        /// <summary>
        /// Every transition gets a new GUID id. Its name defaults to its type, and only the
        /// parent's error exit is named "Error".
        /// </summary>
        static string To(string type, string target, string name = null) => $"<{type} id=\"{Id()}\" name=\"{name ?? type}\"><Target>{target}</Target></{type}>";

        static string Task(string id, string assembly, string cls, string transitions, string variables = "") =>
            $"<ExternalTask id=\"{id}\" name=\"{cls}\"><AssemblyName>{assembly}</AssemblyName><ClassName>{cls}</ClassName><Transitions>{transitions}</Transitions><Variables>{variables}</Variables></ExternalTask>";

        /// <summary>
        /// Each file starts with a StartTask whose default transition leads to the given first
        /// task. It ends with an EndTask and an AbortTask under the ids passed in, so that task
        /// transitions can point at them.
        /// </summary>
        static void Write(string dir, string name, string start, string tasks, string end, string abort, string variables = "") =>
            File.WriteAllText(Path.Combine(dir, name + ".wf"),
                $"<Workflow><Name>{name}</Name><Tasks><StartTask id=\"{Id()}\" name=\"Start\"><Transitions>{To("DefaultTransition", start)}</Transitions></StartTask>{tasks}" +
                $"<EndTask id=\"{end}\" name=\"End\" /><AbortTask id=\"{abort}\" name=\"Abort\" /></Tasks><Variables>{variables}</Variables></Workflow>");

        /// <summary>
        /// Common.Parent runs Common.Child through the WorkflowRunner task, then goes on by its
        /// default transition, or by "Error" when the child was cancelled.
        /// </summary>
        static WorkflowExecutor Load(bool fail)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);

            string count = Id(), childEnd = Id(), childAbort = Id();
            Write(dir, "Common.Child", count,
                Task(count, "Brinevex.Tests.dll", typeof(CountTask).FullName, To("SuccessTransition", childEnd) + To("ErrorTransition", childAbort)),
                childEnd, childAbort);

            string runner = Id(), recount = Id(), end = Id(), abort = Id();
            // The bool is written as True or False. Variables names Fail for the child, whose
            // CountTask reads it to choose its exit. After a cancelled child, recount runs in the
            // parent, and its only SuccessTransition leads to the abort task.
            Write(dir, "Common.Parent", runner,
                Task(runner, "Brinevex.Pos.Common.dll", "Brinevex.Pos.Common.Tasks.WorkflowRunner", To("DefaultTransition", end) + To("ErrorTransition", recount, "Error"),
                    "<Variable name=\"Workflow\">Common.Child</Variable><Variable name=\"Variables\">Fail</Variable>") +
                Task(recount, "Brinevex.Tests.dll", typeof(CountTask).FullName, To("SuccessTransition", abort)),
                end, abort, $"<Variable name=\"Fail\">{fail}</Variable>");

            WorkflowManager.Load(dir);

            var executor = new WorkflowExecutor();
            BrinevexContainer.Register(executor);
            return executor;
        }

        [Fact]
        public void NamedWorkflowRunsItsNestedWorkflowAndBothReportCompletion()
        {
            var executor = Load(false);
            var completed = new List<WorkflowContext>();
            executor.WorkflowExecutionCompleted += (sender, e) => completed.Add(e.WorkflowContext);

            executor.Execute(new WorkflowExecutorPayload("Common.Parent"));

            // The parent's context comes first in the list. Only the child ran CountTask, so Count
            // is 0 in the parent and 1 in the child.
            Assert.Equal(new[] { "Common.Parent", "Common.Child" }, completed.ConvertAll(x => x.Name));
            Assert.False(completed[0].IsCanceled);
            Assert.Equal(0, completed[0].GetVariable<int>("Count"));
            Assert.Equal(1, completed[1].GetVariable<int>("Count"));
            Assert.Null(executor.Current);
            Assert.Null(executor.CurrentTask);
        }

        [Fact]
        public void CancelledNestedWorkflowSendsItsParentByTheErrorTransition()
        {
            var executor = Load(true);
            var completed = new List<WorkflowContext>();
            executor.WorkflowExecutionCompleted += (sender, e) => completed.Add(e.WorkflowContext);

            executor.Execute(new WorkflowExecutorPayload("Common.Parent"));

            // Here the child aborts, and the parent goes by Error to its own CountTask. Its count
            // of 1 shows it ran, and the parent still ends cancelled.
            Assert.True(completed[1].IsCanceled);
            Assert.Equal(1, completed[0].GetVariable<int>("Count"));
            Assert.True(completed[0].IsCanceled);
        }
    }
}
