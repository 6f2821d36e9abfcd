/*
 * Runs the version change plugins that apply since the version stored in Application.Version. A
 * plugin applies if it has a VersionChangeAttribute whose Version is null or above the stored one.
 * The plugins are placed on a stack and run one at a time. Each one is initialized, and its
 * Validated event either starts the next or records a failure and stops the chain. When the stack
 * empties, the bootstrap loader view is requested. After Validate returns, a recorded failure logs
 * the message and exits. Otherwise the running version is stored.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Attributes;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    /// <summary>
    /// Task that runs version change plugins at the end of bootstrap.
    /// </summary>
    public class VersionChangeTask : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A Stack built from a sequence pushes its items in order, so plugins run in reverse of
        /// the order ItemsLocator returns.
        /// </summary>
        private Stack<IVersionChangePlugin> validatorsStack;

        /// <summary>
        /// Set by the Validated handler; Execute tests it right after Validate returns, so it sees
        /// failures reported before Initialize returned.
        /// </summary>
        private bool validationFailed;

        private const string VERSION_PROPERTY = "Application.Version";

        public override string Message => TranslationService.GetTranslation("Bootstrap.VerifyVersion");

        /// <summary>
        /// Runs the version change plugins that apply since the version recorded at the last
        /// passed run, then records the current one; a failed check exits.
        /// </summary>
        public override void Execute()
        {
            var applicationService = BrinevexContainer.Resolve<IApplicationService>();
            var value = applicationService?.GetProperty(VERSION_PROPERTY)?.Value;
            // An empty or missing property leaves previousVersion null.
            var previousVersion = string.IsNullOrEmpty(value) ? null : new Version(value);

            validatorsStack = new Stack<IVersionChangePlugin>(BrinevexContainer.Resolve<ItemsLocator>().GetItems<IVersionChangePlugin>()
                .Where(x => ShouldValidate(x.GetType().GetCustomAttribute<VersionChangeAttribute>(), previousVersion)));

            Validate();

            if (validationFailed)
            {
                // The logged text is the plugin's error or the default message set in
                // OnValidatorValidated.
                logger.Warning(Context.GetVariable<string>("INCOMPATIBLE_VERSION"));

                // Exiting before AddProperty keeps the old version stored, so the same plugins are
                // selected again on the next start.
                ChooseTransition(Workflow.TransitionType.Exit);
                return;
            }

            applicationService?.AddProperty(new ApplicationProperty(VERSION_PROPERTY, Assembly.GetEntryAssembly().GetName().Version.ToString()));

            ChooseTransition();
        }

        private bool ShouldValidate(VersionChangeAttribute attribute, Version previousVersion)
        {
            // Plugins without the attribute never run, and those with a null Version always run.
            // With 2.0 stored, an attribute of 2.1 runs and one of 2.0 does not.
            return attribute != null
                && (attribute.Version == null
                || previousVersion < new Version(attribute.Version));
        }

        private void Validate()
        {
            if (validatorsStack.Count == 0)
            {
                // Reached once every plugin has passed, or straight away when none apply.
                ReloadView();
                return;
            }

            var validator = validatorsStack.Pop();

            // Subscribed before Initialize, so a plugin that reports during Initialize is still
            // handled.
            validator.Validated += OnValidatorValidated;

            ((IPluggable)validator).Initialize();
        }

        private void OnValidatorValidated(object sender, VersionValidatedEventArgs e)
        {
            ((IVersionChangePlugin)sender).Validated -= OnValidatorValidated;

            // On failure the chain stops and the plugins still on the stack are not run.
            if (!e.IsValid)
            {
                // A null plugin error is replaced by the default message.
                Context.SetVariable("INCOMPATIBLE_VERSION", e.Error ?? "Version validation failed!");

                validationFailed = true;

                return;
            }

            Validate();
        }
    }
}
