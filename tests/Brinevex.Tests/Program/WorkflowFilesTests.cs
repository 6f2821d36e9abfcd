/*
 * Makes each .wf file in the Workflows folder one theory case and loads it through
 * WorkflowManager. Each case checks that the loaded instance keeps the file's name and has one
 * task per element under Tasks. It also checks that there is exactly one start task and that every
 * transition's target id resolves to a task of that instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Workflow;
using Xunit;

namespace Brinevex.Tests.Program
{
    /// <summary>
    /// The program's Workflows folder, as the build lays it out beside the test (modules under
    /// Modules/&lt;ModuleName&gt;/).
    /// </summary>
    public class WorkflowFilesTests
    {
        private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Workflows");

        /// <summary>
        /// Sorting gives the cases a stable order, and the names are read when the theory data is
        /// built.
        /// </summary>
        public static TheoryData<string> Files()
        {
            var data = new TheoryData<string>();
            foreach (var file in Directory.GetFiles(Folder, "*.wf").OrderBy(x => x))
            {
                data.Add(Path.GetFileNameWithoutExtension(file));
            }
            return data;
        }

        [Theory]
        [MemberData(nameof(Files))]
        public void LoadsWithEveryTaskAClassOfTheBuildAndEveryTransitionInsideTheWorkflow(string name)
        {
            // Tasks that read the plug-ins while they are created find them as after Bootstrap.
            BrinevexContainer.Register(BrinevexContainer.Resolve<ItemsLocator>() ?? new ItemsLocator(new ModuleManager(new DirectoryModuleCatalog())));
            // Loading again in every case makes each case independent of how earlier cases left
            // the manager.
            WorkflowManager.Load(Folder);

            var context = WorkflowManager.GetInstance(name);
            var declared = XDocument.Load(Path.Combine(Folder, name + ".wf")).Root.Element("Tasks").Elements().ToList();

            Assert.Equal(name, context.Name);
            Assert.Equal(declared.Count, context.Tasks.Count);
            Assert.Single(context.Tasks.OfType<StartTask>());
            // A target that names no task in this instance makes GetTaskById return null and fails
            // the case.
            Assert.All(context.Tasks.SelectMany(t => t.Transitions), transition => Assert.NotNull(Task.GetTaskById(context, transition.TaskID)));
        }
    }
}
