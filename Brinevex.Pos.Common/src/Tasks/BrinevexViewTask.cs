/*
 * Asks the UI to show a view whose URI comes from the task's "Uri" variable. Execute passes that
 * URI and a refresh flag to the base ShowView helper, which publishes a ViewRequestEvent. The
 * refresh flag is read from the "Refresh" variable once and then cached for the life of the task
 * instance.
 */
using Brinevex.Common.Logging;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Workflow;
using System;
using System.Linq;

namespace Brinevex.Pos.Common.Tasks
{
    public class BrinevexViewTask : BrinevexWorkflowTask
    {
        private const string REFRESH_VARIABLE_NAME = "Refresh";
        private static readonly ILogger logger = LoggerFactory.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private bool? _refreshView;
        private bool _acceptsBack;

        public virtual string Uri => GetVariable<string>("Uri");

        /// <summary>
        /// "AcceptBack" is matched case-insensitively. When the variable is absent the result is
        /// true. A present value is parsed with bool.TryParse, so text other than true/false gives
        /// false. The value is re-read on every access.
        /// </summary>
        public override bool AcceptsBack
        {
            get
            {
                var variable = Variables.FirstOrDefault(x => x.Name.Equals("AcceptBack", StringComparison.OrdinalIgnoreCase));
                if (variable == null)
                {
                    return true;
                }
                else
                {
                    bool.TryParse(variable.Value.ToString(), out _acceptsBack);
                    return _acceptsBack;
                }
            }
        }

        /// <summary>
        /// The value is parsed on first access and cached in _refreshView. A missing or unparsable
        /// "Refresh" gives false, and later changes to the variable are not picked up.
        /// </summary>
        public bool RefreshView
        {
            get
            {
                if (!_refreshView.HasValue)
                {
                    var value = false;

                    if (Variables.Any(x => x.Name.Equals(REFRESH_VARIABLE_NAME, StringComparison.OrdinalIgnoreCase)))
                    {
                        bool.TryParse(GetVariable<string>(REFRESH_VARIABLE_NAME), out value);
                    }

                    _refreshView = value;
                }

                return _refreshView.Value;
            }
        }

        public override void Execute()
        {
            this.ShowView(Uri, RefreshView);
        }

        public override string ToString()
        {
            // Falls back from Name to Uri, then to the default type name.
            return this.Name ?? this.Uri ?? base.ToString();
        }
    }
}
