/*
 * Routes a workflow by treating the task's own variables as conditions on the running context and
 * choosing the success or error transition. Execute walks the Variables list and calls
 * CheckVariable for each one. CheckVariable resolves the object named by the part of the variable
 * name before the first dot, either a system object or a context variable. It can then read a
 * property path from that object and compares the result as text with the expected value. The
 * markers "{NULL}" and "{NOT_NULL}" test for absence or presence instead of a literal value.
 */
using System;
using System.Collections.Generic;
using Brinevex.Common.Logging;
using System.Reflection;

using Brinevex.Common.Helpers;

namespace Brinevex.Workflow
{
    public class RouterTask : Task
    {
        private const string NULL_VALUE = "{NULL}";
        private const string NOT_NULL_VALUE = "{NOT_NULL}";

        readonly static ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When true, every variable must match, and the loop stops at the first failure; when
        /// false, one match is enough, and the loop stops at the first success.
        /// </summary>
        public bool IsExclusive { get; set; }

        public override void Execute()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug(string.Format("Execute router task - {0}", this.Name));
            }

            // Starts true, so a router with no variables takes the success transition. In the
            // non-exclusive case the value left after the loop is the last check's result, which
            // is false only if no variable matched.
            bool checkSucceeded = true;

            foreach (WorkflowVariable variable in this.Variables)
            {
                checkSucceeded = CheckVariable(variable);

                if (!checkSucceeded && IsExclusive)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug(string.Format("Check failed for variable {0}", variable));
                    break;
                }
                else if (!IsExclusive && checkSucceeded)
                {
                    break;
                }
            }

            if (checkSucceeded)
            {
                logger.Debug("Variable match found.");
                this.ChooseTransition(TransitionType.SuccessTransition);
            }
            else
            {
                logger.Debug("No variable value match.");
                this.ChooseTransition(TransitionType.ErrorTransition);
            }
        }

        private bool CheckVariable(WorkflowVariable variable)
        {
            object currentObject = null;

            // Check if it is one of system variables
            if (variable.Name.StartsWith(@"$"))
            {
                // Only the part before the first dot is looked up, so "$WORKFLOW.Name" resolves
                // the context and then reads its Name.
                currentObject = GetSystemObject(variable.Name.Split('.')[0]);
            }
            else
            {
                string name = variable.Name.Split('.')[0];

                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("Lookup variable \"{0}\"", name));

                currentObject = this.Context.GetVariable(name);

                if (logger.IsDebugEnabled)
                    logger.Debug(string.Format("Variable found: {0}", currentObject != null));
            }

            if (logger.IsDebugEnabled)
                logger.Debug(string.Format("Validating variable {0}", variable.ToString()));

            object value = null;

            if (currentObject != null)
            {
                if (logger.IsDebugEnabled)
                    logger.Debug("Variable exists. Trying to find variable value.");

                // A dot at position zero does not count as a property path; the whole object is
                // then compared as text.
                if (variable.Name.IndexOf(".") > 0)
                {
                    // Find the value of the property                    
                    String propertyName = variable.Name.Remove(0, variable.Name.IndexOf(".") + 1);

                    value = TypeHelper.GetPropertyValue(currentObject, propertyName);
                }
                else
                {
                    // If not, property name is current name
                    value = currentObject.ToString();
                }

                if (value != null && variable.Value != null && variable.Value.ToString() == NOT_NULL_VALUE)
                {
                    if (logger.IsDebugEnabled)
                        logger.Debug("Found match for NOT_NULL value. Specified variable exists.");
                    return true;
                }
                else
                {
                    // Decimals are compared through their double text, so 5.50m gives "5.50", then
                    // 5.5, then "5.5", and matches an expected "5.5" with a dot decimal separator.
                    if (value is decimal)
                        value = double.Parse(value.ToString());

                    // The comparison is textual and ignores case, so a bool true matches "True" or
                    // "true"; a null property value never matches here.
                    return value != null && value.ToString().Equals(variable.Value.ToString(), StringComparison.OrdinalIgnoreCase);
                }
            }
            else if (variable.Value.Equals(NULL_VALUE))
            {
                // Reached only when the named object was not found; "{NULL}" is then the one
                // expected value that counts as a match, so "{NOT_NULL}" or any literal fails.
                if (logger.IsDebugEnabled)
                    logger.Debug("Found match for NULL reference. Returning true for variable check.");

                // Reference is null, but need to check for the value, no need to continue
                return true;
            }

            if (logger.IsDebugEnabled)
                logger.Debug("Variable do not exists exists. Returning false, and exiting task.");

            // Defined workflow variable do not exists in workflow. Return false for condition, not continue workflow.
            return false;
        }

        /// <summary>
        /// Upper-cases the first segment of the name, so "$workflow" also works; any other system
        /// name gives null, which then only matches "{NULL}".
        /// </summary>
        private object GetSystemObject(string parameterName)
        {
            switch (parameterName.ToUpper())
            {
                case "$WORKFLOW":
                    return this.Context;
                default:
                    return null;
            }
        }

        public override string ToString()
        {
            return string.Format("Router task - {0}", this.Name);
        }
    }
}
