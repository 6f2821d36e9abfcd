/*
 * Runs small XML workflows through WorkflowManager, with two test tasks loaded by assembly and
 * class name as external tasks. The first copies its Text variable into the context as Greeting;
 * the second appends an exclamation mark and picks the success or error transition from the Fail
 * variable. Each test writes a .wf file into a fresh temp folder, loads that folder, gets a
 * context by name and runs it.
 */
using System;
using System.IO;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Foundation
{
    /// <summary>
    /// Copies its own Text variable into the shared context as Greeting, then calls
    /// ChooseTransition with no argument; the workflows below give it only a DefaultTransition.
    /// </summary>
    public class SetGreetingTask : Task
    {
        public override void Execute()
        {
            Context.SetVariable("Greeting", GetVariable("Text"));
            ChooseTransition();
        }
    }

    public class ReadGreetingTask : Task
    {
        public override void Execute()
        {
            Context.SetVariable("Read", Context.GetVariable<string>("Greeting") + "!");
            // Fail comes from the workflow-level Variables, written as True or False by bool
            // formatting, so one file layout takes either path.
            ChooseTransition(Context.GetVariable<bool>("Fail") ? TransitionType.ErrorTransition : TransitionType.SuccessTransition);
        }
    }

    public class WorkflowManagerTests
    {
        /// <summary>
        /// Fixed task ids, so transitions can name their targets in Target; transition ids are
        /// fresh GUIDs made in To.
        /// </summary>
        const string Start = "00000000-0000-0000-0000-000000000001", Set = "00000000-0000-0000-0000-000000000002",
            Read = "00000000-0000-0000-0000-000000000003", End = "00000000-0000-0000-0000-000000000004", Abort = "00000000-0000-0000-0000-000000000005";

        /// <summary>
        /// Builds an ExternalTask element pointing at a class in this test assembly; transitions
        /// and variables are raw XML fragments placed inside it.
        /// </summary>
        static string External(string id, string cls, string transitions, string variables = "") =>
            $"<ExternalTask id=\"{id}\" name=\"{cls}\"><AssemblyName>Brinevex.Tests.dll</AssemblyName><ClassName>Brinevex.Tests.Foundation.{cls}</ClassName>{transitions}{variables}</ExternalTask>";

        /// <summary>
        /// The element's tag is the transition type, and Target is a task id; To("ErrorTransition",
        /// Abort) gives an ErrorTransition element whose Target is the Abort id.
        /// </summary>
        static string To(string type, string target) => $"<{type} id=\"{Guid.NewGuid()}\" name=\"{type}\"><Target>{target}</Target></{type}>";

        static WorkflowContext Load(bool fail)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Test Flow.wf"),
                "<Workflow><Name>Test Flow</Name><Tasks>" +
                $"<StartTask id=\"{Start}\" name=\"Start\"><Transitions>{To("DefaultTransition", Set)}</Transitions></StartTask>" +
                External(Set, "SetGreetingTask", $"<Transitions>{To("DefaultTransition", Read)}</Transitions>", "<Variables><Variable name=\"Text\">Hello</Variable></Variables>") +
                External(Read, "ReadGreetingTask", $"<Transitions>{To("SuccessTransition", End)}{To("ErrorTransition", Abort)}</Transitions>") +
                $"<EndTask id=\"{End}\" name=\"End\" /><AbortTask id=\"{Abort}\" name=\"Abort\" />" +
                $"</Tasks><Variables><Variable name=\"Fail\">{fail}</Variable></Variables></Workflow>");

            WorkflowManager.Load(dir);
            // The file and its Name say Test Flow, yet the context is asked for as TESTFLOW; the
            // comments test asks with the space.
            return WorkflowManager.GetInstance("TESTFLOW");
        }

        [Fact]
        public void RunsTasksThroughTransitionsToTheEndTaskHandingOnAVariable()
        {
            // Success path is Start, Set, Read, End: Read then holds Hello plus an exclamation
            // mark, and Completed reports EndTask without Cancel.
            var context = Load(false);
            WorkflowContextEventArgs completed = null;
            context.Completed += (sender, e) => completed = e;

            context.Run();

            Assert.Equal("Hello!", context.GetVariable("Read"));
            Assert.IsType<EndTask>(completed.CurrentTask);
            Assert.False(completed.Cancel);
        }

        [Fact]
        public void WorkflowWithCommentsIsFoundByItsFileNameWithTheSpace()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // Comments sit in Tasks, in Transitions and in both Variables lists, and the
            // workflow-level list holds only a comment, so loading must step over comment nodes.
            File.WriteAllText(Path.Combine(dir, "Noted Flow.wf"),
                "<Workflow><Name>Noted Flow</Name><Tasks><!-- start -->" +
                $"<StartTask id=\"{Start}\" name=\"Start\"><Transitions><!-- on -->{To("DefaultTransition", Set)}</Transitions></StartTask>" +
                External(Set, "SetGreetingTask", $"<Transitions>{To("DefaultTransition", End)}</Transitions>", "<Variables><!-- text --><Variable name=\"Text\">Hello</Variable></Variables>") +
                $"<EndTask id=\"{End}\" name=\"End\" /></Tasks><Variables><!-- none --></Variables></Workflow>");
            WorkflowManager.Load(dir);

            var context = WorkflowManager.GetInstance("Noted Flow");
            context.Run();

            Assert.Equal("Hello", context.GetVariable("Greeting"));
        }

        [Fact]
        public void ErrorTransitionReachesTheAbortTaskAndCancels()
        {
            // With Fail true, Read takes ErrorTransition to Abort, which shows up as Cancel on
            // Completed and as IsCanceled on the context.
            var context = Load(true);
            bool? canceled = null;
            context.Completed += (sender, e) => canceled = e.Cancel;

            context.Run();

            Assert.True(canceled);
            Assert.True(context.IsCanceled);
        }
    }
}
