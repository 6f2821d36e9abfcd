using System;
using System.Linq;
using System.Threading;
using System.Xml;
using Brinevex.Pos.Common;
using Brinevex.Tests.Storage;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Modules
{
    /// <summary>
    /// A workflow that runs tasks of any assembly one after another, as a .wf file chains them
    /// without its views: Next and Success go on to the next task; Error, Cancel and Break end it
    /// cancelled.
    /// </summary>
    public static class Flow
    {
        public static string Add(string name, params (string Assembly, string Class)[] tasks)
        {
            var id = Enumerable.Range(0, tasks.Length + 3).Select(x => Guid.NewGuid().ToString()).ToList();
            string abort = id[tasks.Length + 2];
            string To(string type, string label, string target) => $"<{type} id=\"{Guid.NewGuid()}\" name=\"{label}\"><Target>{target}</Target></{type}>";
            var xml = $"<Workflow><Name>{name}</Name><Tasks><StartTask id=\"{id[0]}\" name=\"Start\"><Transitions>{To("DefaultTransition", "Next", id[1])}</Transitions></StartTask>";
            for (int i = 1; i <= tasks.Length; i++)
            {
                xml += $"<ExternalTask id=\"{id[i]}\" name=\"{tasks[i - 1].Class}\"><AssemblyName>{tasks[i - 1].Assembly}</AssemblyName><ClassName>{tasks[i - 1].Class}</ClassName><Transitions>" +
                    To("DefaultTransition", "Next", id[i + 1]) + To("Next", "Success", id[i + 1]) + To("ErrorTransition", "Error", abort) + To("Cancel", "Cancel", abort) + To("Break", "Break", abort) + "</Transitions></ExternalTask>";
            }
            xml += $"<EndTask id=\"{id[tasks.Length + 1]}\" name=\"End\" /><AbortTask id=\"{abort}\" name=\"Abort\" /></Tasks></Workflow>";
            var document = new XmlDocument();
            document.LoadXml(xml);
            WorkflowManager.Add(name, document);
            return name;
        }

        /// <summary>
        /// Runs the workflow through the till's executor and waits until it ends, also when a task
        /// goes on from a background print.
        /// </summary>
        public static WorkflowContext Run(Till till, string name, params (string Name, object Value)[] variables)
        {
            var workflow = WorkflowManager.GetInstance(name);
            foreach (var variable in variables)
            {
                workflow.SetVariable(variable.Name, variable.Value);
            }
            using (var ended = new ManualResetEventSlim())
            {
                workflow.Completed += (sender, e) => ended.Set();
                till.Executor.Execute(new WorkflowExecutorPayload(workflow));
                Assert.True(ended.Wait(TimeSpan.FromSeconds(10)), name + " did not end");
            }
            return workflow;
        }
    }
}
