/*
 * Runs each located refund validator in turn against the reference document number and the current
 * order. The first run is queued on the dispatcher at ContextIdle priority, so Execute returns
 * before any validator runs. A failing validator's ErrorMessage is shown in a dialog and the
 * workflow goes back. If all pass, or none exist, it moves to Next.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Brinevex.Workflow;
using Brinevex.Common.Text;

namespace Brinevex.Pos.Common.Tasks.Documents
{
    public class ValidateRefundTask : BrinevexWorkflowTask
    {
        private static List<IRefundValidator> _handlers;
        /// <summary>
        /// The validators are located on first access and shared by all instances through the
        /// static field.
        /// </summary>
        private List<IRefundValidator> Handlers => _handlers ?? (_handlers = BrinevexContainer.Resolve<ItemsLocator>().GetItems<IRefundValidator>().ToList());

        private int currentValidatorIndex;

        public override bool AcceptsBack => false;

        public override void Execute()
        {
            if (Handlers.Any())
            {
                currentValidatorIndex = 0;

                Application.Current.Dispatcher.BeginInvoke(new System.Action(() => RunNextValidator()), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
            else
            {
                ChooseTransition(TransitionType.Next);
            }
        }

        private void RunNextValidator()
        {
            var handler = Handlers[currentValidatorIndex];
            currentValidatorIndex++;

            // Unsubscribing first ensures a handler left attached by an earlier run is not added
            // twice.
            handler.Validated -= OnValidated;
            handler.Validated += OnValidated;
            handler.Validate(Context.GetVariable<string>("ReferenceDocumentNumber"), Order);
        }

        private void OnValidated(object sender, RefundValidationEventArgs e)
        {
            ((IRefundValidator)sender).Validated -= OnValidated;

            if (!e.IsValid)
            {
                BrinevexContainer.Resolve<IDialogService>().ShowDialog(((IRefundValidator)sender).ErrorMessage, 
                    TranslationService.GetTranslation("Validations.Refund.Invalid"),
                    MessageBoxButton.OK, DialogType.Error);
                ChooseTransition(TransitionType.Back);
            }
            else
            {
                // currentValidatorIndex already points past the validator that just finished, so a
                // value below Count means another one is waiting.
                if (currentValidatorIndex < Handlers.Count)
                {
                    RunNextValidator();
                }
                else
                {
                    ChooseTransition(TransitionType.Next);
                }
            }
        }
    }
}
