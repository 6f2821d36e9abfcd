/*
 * Keeps workflow definitions as XML documents in a static dictionary and builds WorkflowContext
 * instances from them. Load reads matching files and passes each to Add, which stores it under its
 * name with whitespace removed and upper-cased; GetInstance normalises the requested name the same
 * way. GetInstance first takes a prebuilt context from a per-name pool guarded by poolLock,
 * otherwise parsing one from the document. When the context's UseWorkflowPool flag is set, a
 * background thread tops the pool back up to ten. CreateWorkflowFromXmlDocument turns tasks,
 * transitions and variables into objects.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Brinevex.Workflow.Exceptions;

using Brinevex.Common.Logging;
using System.Threading;
using System.Text.RegularExpressions;
using Brinevex.Common.Helpers;

namespace Brinevex.Workflow
{
    public class WorkflowManager
    {
        /// <summary>
        /// Entries are compared against the lower-cased file extension, so they must be lower case
        /// and include the dot to ever match.
        /// </summary>
        private static string[] _extensions = new[] { ".fw", ".wf" };

        /// <summary>
        /// Replacing the array only affects later Load calls; documents already added stay.
        /// </summary>
        public static string[] WorkflowFileExtensions {
            get { return _extensions; }
            set { _extensions = value; }
        }

        readonly static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Definitions keyed by normalised name; a later Add with the same key replaces the
        /// document.
        /// </summary>
        static Dictionary<string, XmlDocument> workflowDocumentsDictionary = new Dictionary<string, XmlDocument>();
        /// <summary>
        /// Prebuilt contexts waiting to be handed out, keyed by the same normalised name; a context
        /// leaves its list when GetInstance takes it.
        /// </summary>
        static Dictionary<string, List<WorkflowContext>> dictWorkflowContexts = new Dictionary<string, List<WorkflowContext>>();
        /// <summary>
        /// Guards dictWorkflowContexts and the pooled lists.
        /// </summary>
        static readonly object poolLock = new object();

        /// <summary>
        /// Loads workflows from the "Workflows" directory in the application base directory.
        /// </summary>
        public static void Load()
        {
            var workflowDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workflows");
            Load(workflowDirectory);
        }

        /// <summary>
        /// Loads workflows from directory in param {directoryPath}.
        /// </summary>
        /// <param name="directoryPath">Path to directory to look for workflow files. Should end with back slash.</param>        
        public static void Load(string directoryPath)
        {
            // Creating a missing directory means an absent folder loads nothing instead of
            // failing.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            logger.Info(string.Format("Loading workflows from directory {0}", directoryPath));

            // Searches all subdirectories as well.
            IEnumerable<string> dirInfo = from s in Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories)
                                          where WorkflowFileExtensions.Contains(Path.GetExtension(s).ToLower())
                                          select s;

            foreach (string workflowFile in dirInfo)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("Loading workflow from file\n\tFile name: " + workflowFile);

                XmlDocument currentDocument = new XmlDocument();
                // With no resolver, external resources referenced by the file, such as DTDs, are
                // not fetched.
                currentDocument.XmlResolver = null;
                currentDocument.Load(workflowFile);

                FileInfo fi = new FileInfo(workflowFile);
                // The key is the file name without its extension and spaces, e.g. "Order Flow.wf"
                // gives "OrderFlow", which Add then stores as "ORDERFLOW".
                string name = fi.Name.Replace(fi.Extension, "").Replace(" ", "");

                // Two files whose names normalise alike overwrite each other, and the one loaded
                // later wins.
                Add(name, currentDocument);
            }
        }

        public static void Add(string name, XmlDocument document)
        {
            if (logger.IsDebugEnabled)
                logger.Debug("Add workflow \"" + name + "\" to dictionary");

            // Removes every whitespace character, not only spaces, and upper-cases with the
            // current culture.
            name = Regex.Replace(name, @"\s", "").ToUpper();

            if (!workflowDocumentsDictionary.ContainsKey(name))
            {
                workflowDocumentsDictionary.Add(name, document);

                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("Workflow \"{0}\" added to dictionary", name));
            }
            else
            {
                // Contexts already pooled from the previous document stay in the pool and are
                // still handed out.
                workflowDocumentsDictionary[name] = document;

                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("Replaced workflow \"{0}\" in dictionary", name));
            }
        }

        public static WorkflowContext GetInstance(string workflowName)
        {
            if (string.IsNullOrEmpty(workflowName))
            {
                throw new ArgumentNullException(nameof(workflowName));
            }

            logger.Debug(string.Format("Creating workflow {0}", workflowName));

            // Lookup normalises the name the same way Add does.
            string key = Regex.Replace(workflowName, @"\s", "").ToUpper();
            // The exception carries the name as the caller gave it, not the normalised key.
            if (!workflowDocumentsDictionary.ContainsKey(key))
            {
                throw new WorkflowNotFoundException(workflowName);
            }

            workflowName = key;

            WorkflowContext context = null;

            // Taking and removing the first pooled context under the lock ensures two callers
            // never receive the same instance.
            lock (poolLock)
            {
                if (dictWorkflowContexts.ContainsKey(workflowName) && dictWorkflowContexts[workflowName].Count > 0)
                {
                    context = dictWorkflowContexts[workflowName][0];
                    dictWorkflowContexts[workflowName].RemoveAt(0);
                }
            }
            if (context == null)
            {
                // With an empty or missing pool, the context is built synchronously from the
                // document.
                context = CreateWorkflowFromXmlDocument(workflowDocumentsDictionary[workflowName]);
            }

            // The flag comes from the context just handed out, so the first request for a pooled
            // workflow builds one directly and only then starts filling the pool.
            if (context.UseWorkflowPool)
            {
                CheckWorkflowPool(workflowName);
            }

            return context;
        }

        public static bool Exists(string workflowName)
        {
            // A null name makes Regex.Replace throw ArgumentNullException.
            return workflowDocumentsDictionary.ContainsKey(Regex.Replace(workflowName, @"\s", "").ToUpper());
        }

        private static void CheckWorkflowPool(string workflowName)
        {
            bool refill;
            lock (poolLock)
                refill = !dictWorkflowContexts.ContainsKey(workflowName) || dictWorkflowContexts[workflowName].Count <= 5;
            // Refills when the pool has five or fewer contexts; each call can start another
            // thread, and the limit of ten checked in CreatePool under the lock keeps them from
            // overfilling it.
            if (refill)
                new Thread(new ParameterizedThreadStart(CreateWorflowPool)).Start(workflowName);
        }

        /// <summary>
        /// Runs on its own thread with the normalised name as argument; failures inside the try are
        /// logged and never reach the GetInstance caller.
        /// </summary>
        private static void CreateWorflowPool(object workflowName)
        {
            if (string.IsNullOrEmpty((string)workflowName))
                throw new ArgumentNullException(nameof(workflowName));

            try
            {
                // Errors while filling the pool are logged.
                lock (poolLock)
                {
                    if (!dictWorkflowContexts.ContainsKey((string)workflowName))
                        dictWorkflowContexts.Add((string)workflowName, new List<WorkflowContext>());
                }
                CreatePool((string)workflowName);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Error checking workflow pool for workflow {0}", workflowName), ex);
            }
        }

        private static void CreatePool(string workflowName)
        {
            // The snapshot only bounds how many contexts this thread builds: with 4 pooled it
            // builds at most 6, while other callers may take contexts meanwhile.
            int count;
            lock (poolLock)
                count = dictWorkflowContexts.ContainsKey(workflowName) ? dictWorkflowContexts[workflowName].Count : 0;

            // Tops the pool up to ten contexts; contexts are built outside the lock.
            while (count < 10)
            {
                // Building happens outside the lock, so GetInstance is not blocked during XML
                // parsing.
                WorkflowContext created = CreateWorkflowFromXmlDocument(workflowDocumentsDictionary[workflowName]);
                lock (poolLock)
                {
                    if (!dictWorkflowContexts.ContainsKey(workflowName))
                        dictWorkflowContexts.Add(workflowName, new List<WorkflowContext>());
                    // If other threads have already filled the list, the context just built is
                    // dropped and the loop ends.
                    if (dictWorkflowContexts[workflowName].Count >= 10)
                        break;
                    dictWorkflowContexts[workflowName].Add(created);
                }
                count++;
            }
        }

        /// <summary>
        /// Builds a new context by reading the header elements, then each task element with its
        /// transitions and variables, then the workflow-level variables, all in document order.
        /// </summary>
        private static WorkflowContext CreateWorkflowFromXmlDocument(XmlDocument xmlDoc)
        {
            WorkflowContext context = new WorkflowContext();

            XmlNode name = xmlDoc.SelectSingleNode("Workflow/Name");
            if (name != null)
            {
                context.Name = name.InnerText.Trim();
            }
            else
            {
                // Without a Name element, the file name of the document's BaseURI is used, so this
                // relies on a document that was loaded from a location.
                FileInfo fi = new FileInfo(new Uri(xmlDoc.BaseURI).LocalPath);
                context.Name = fi.Name.Replace(fi.Extension, "");
            }

            // An absent element leaves UseWorkflowPool false.
            var useWorkflowPool = xmlDoc.SelectSingleNode("Workflow/UseWorkflowPool");
            if (useWorkflowPool != null)
            {
                bool usePool;
                // An unparsable value sets usePool to false.
                bool.TryParse(useWorkflowPool.InnerText, out usePool);
                context.UseWorkflowPool = usePool;
            }

            var action = xmlDoc.SelectSingleNode("Workflow/Action");
            if (action != null)
            {
                if (!string.IsNullOrEmpty(action.InnerText))
                {
                    var act = WorkflowAction.None;
                    // Enum.TryParse is case-sensitive and on failure sets act to the enum's zero
                    // value.
                    Enum.TryParse(action.InnerText, out act);

                    context.Action = act;
                }
            }

            XmlNode tasks = xmlDoc.SelectSingleNode("Workflow/Tasks");
            if (tasks != null)
            {
                XmlElement elem;

                foreach (var t in tasks.ChildNodes)
                {
                    // Non-element children such as comments give null here and are skipped.
                    elem = t as XmlElement;
                    if (elem == null)
                        continue;

                    Task task = null;

                    // The element name selects the task class, e.g. a RouterTask element with id
                    // and name attributes.
                    string type = elem.Name; // It is actually type

                    TaskType taskType = StringHelper.ToEnum<TaskType>(type);

                    switch (taskType)
                    {
                        case TaskType.StartTask:
                            task = new StartTask();
                            break;
                        case TaskType.ExternalTask:
                            // External tasks need AssemblyName and ClassName child elements; the
                            // class is created by CreateTask.
                            task = CreateTask(elem.SelectSingleNode("AssemblyName").InnerText.Trim(), elem.SelectSingleNode("ClassName").InnerText.Trim());
                            break;
                        case TaskType.RouterTask:
                            task = new RouterTask();

                            // A missing or unparsable IsExclusive gives a non-exclusive router,
                            // which needs only one matching variable.
                            bool exclusive = false;
                            if (elem.SelectSingleNode("IsExclusive") != null)
                            {
                                bool.TryParse(elem.SelectSingleNode("IsExclusive").InnerText.Trim(), out exclusive);
                            }
                            ((RouterTask)task).IsExclusive = exclusive;
                            break;
                        case TaskType.DatabaseTask:
                            // The created class has to derive from DatabaseTask for the casts
                            // below; a Query element is required, while QueryType is optional and
                            // an empty one keeps the default.
                            task = CreateTask(elem.SelectSingleNode("AssemblyName").InnerText.Trim(), elem.SelectSingleNode("ClassName").InnerText.Trim());

                            if (elem.SelectSingleNode("QueryType") != null)
                            {
                                var queryType = elem.SelectSingleNode("QueryType").InnerText;
                                if (!string.IsNullOrEmpty(queryType))
                                    ((DatabaseTask)task).QueryType = StringHelper.ToEnum<QueryType>(queryType);
                            }

                            ((DatabaseTask)task).Query = elem.SelectSingleNode("Query").InnerText;
                            break;
                        case TaskType.AbortTask:
                            task = new AbortTask();
                            break;
                        case TaskType.EndTask:
                            task = new EndTask();
                            break;
                        default:
                            break;
                    }

                    task.Context = context;
                    // The id attribute must be GUID text; a missing attribute gives an empty
                    // string, and new Guid then throws FormatException.
                    task.ID = new Guid(elem.GetAttribute("id"));
                    task.Name = elem.GetAttribute("name");

                    XmlNode transitions = elem.SelectSingleNode("Transitions");
                    if (transitions != null)
                    {
                        foreach (XmlElement e in transitions.SelectNodes("*"))
                        {
                            Transition transition = new Transition();

                            // Each child element of Transitions is one transition: its element
                            // name is its type, and its Target text is the ID of the task it leads
                            // to, kept as a string.
                            transition.Type = StringHelper.ToEnum<TransitionType>(e.Name); // It is actually type
                            transition.ID = new Guid(e.GetAttribute("id"));
                            transition.Name = e.GetAttribute("name");
                            transition.TaskID = e.SelectSingleNode("Target").InnerText;

                            task.Transitions.Add(transition);
                        }
                    }

                    XmlNode variables = elem.SelectSingleNode("Variables");
                    if (variables != null)
                    {
                        foreach (XmlElement variableElement in variables.SelectNodes("*"))
                        {
                            // Task variables are stored with their text as value; for a router
                            // these are the expected values that CheckVariable compares as text.
                            task.Variables.Add(new WorkflowVariable(variableElement.GetAttribute("name"), variableElement.InnerText));
                        }
                    }

                    context.Tasks.Add(task);
                }
            }

            var generalvariables = xmlDoc.SelectSingleNode("Workflow/Variables");
            if (generalvariables != null)
            {
                foreach (XmlElement elem in generalvariables.SelectNodes("*"))
                {
                    // Workflow-level variables go to the context, where tasks read and set them
                    // through GetVariable and SetVariable.
                    context.Variables.Add(new WorkflowVariable(elem.GetAttribute("name"), elem.InnerText));
                }
            }

            return context;
        }

        private static Task CreateTask(string assemblyFilePath, string className)
        {
            // Resolves the assembly relative to the application base directory; Path.Combine
            // returns assemblyFilePath itself when it is absolute.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFilePath);

            logger.Debug(@"Lookup assembly in " + path);
            logger.Debug(string.Format("Create task from class {0}", className));

            if (!File.Exists(path))
            {
                // Retries with ".dll" appended, e.g. "Tasks\MyTasks" becomes "Tasks\MyTasks.dll"
                // under the base directory.
                path = path + ".dll";
                if (!File.Exists(path))
                {
                    var ex = new AssemblyNotFoundException(string.Format("Cannot find assembly \"{0}\"", assemblyFilePath), assemblyFilePath);
                    logger.Error(ex);
                    throw ex;
                }
            }

            try
            {
                logger.Debug(@"Create instance of " + className + " from " + path);

                // The unwrapped object is cast with as, so a class that is not a Task gives null
                // rather than an exception.
                return Activator.CreateInstanceFrom(path, className).Unwrap() as Task;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Rethrows after logging, keeping the original stack trace.
                throw;
            }
        }
    }
}
