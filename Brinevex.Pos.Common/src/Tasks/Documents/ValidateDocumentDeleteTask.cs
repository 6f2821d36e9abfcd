/*
 * Runs each delete validator supplied by the ItemsLocator against the context document, one at a
 * time. The next validator starts only after the current one raises Validated. The first invalid
 * result sends the workflow back; if all pass, or there are none, the workflow moves forward.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.Linq;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class ValidateDocumentDeleteTask : DocumentTaskBase
    {
        /// <summary>
        /// This list is static, so it is located once and the same validator instances are shared
        /// by every task instance.
        /// </summary>
        private static List<IDeleteDocumentValidator> _handlers;

        private List<IDeleteDocumentValidator> Handlers
        {
            get
            {
                if (_handlers == null)
                {
                    _handlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IDeleteDocumentValidator>().ToList();
                }

                return _handlers;
            }
        }
        /// <summary>
        /// The index of the next validator to run; Execute resets it so each run starts
        /// from the first validator.
        /// </summary>
        private int index;

        public override void Execute()
        {
            index = 0;
            if (Handlers.Any())
            {
                RunNextValidator();
            }
            else
            {
                ChooseTransition();
            }
        }

        private void RunNextValidator()
        {
            var handler = Handlers[index];
            index++;

            // Removing the handler before adding it keeps a single subscription even if an earlier
            // run left one attached.
            handler.Validated -= OnValidated;
            handler.Validated += OnValidated;
            handler.Validate(Document);
        }

        private void OnValidated(object sender, DeleteDocumentValidationEventArgs e)
        {
            ((IDeleteDocumentValidator)sender).Validated -= OnValidated;

            OnValidated(e.IsValid);
        }

        private void OnValidated(bool isValid)
        {
            if(!isValid)
            {
                ChooseTransition(TransitionType.Back);
            }
            else
            {
                // index was advanced when the current validator started, so with 3 validators it
                // equals 3 after the third one and the task moves forward.
                if (index < Handlers.Count)
                {
                    RunNextValidator();
                }
                else
                {
                    ChooseTransition();
                }
            }
        }
    }
}
