/*
 * Loads the product catalogue on a BackgroundWorker during startup. An unsuccessful
 * LoadProductsResult is stored in the context as LoadProductsResult. An exception is logged,
 * stored with SetError and passed on as the worker's result. When the worker completes, either of
 * those chooses Exit; otherwise the next transition.
 */
using System;
using System.ComponentModel;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Workflow;

namespace Brinevex.Pos.Common.Tasks.Bootstrap
{
    public class ProductLoader : BootstrapTaskBase
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(typeof(ProductLoader));

        public override void Execute()
        {
            LoadProductsResult result = null;

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                worker.DoWork += (sender, e) =>
                {
                    try
                    {
                        // If LoadProducts returns null, reading Success throws, and the catch
                        // below turns that into an error result.
                        result = Singleton<ProductFacade>.Instance.LoadProducts();

                        if (!result.Success)
                        {
                            Context.SetVariable("LoadProductsResult", result);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        SetError(ex);
                        // Setting e.Result lets the completion handler tell a thrown exception
                        // apart from an unsuccessful result.
                        e.Result = ex;
                    }
                };

                worker.RunWorkerCompleted += (sender, e) =>
                {
                    // Order matters: when an exception left result null, the first test is already
                    // true and result.Success is never read.
                    if ((e.Result != null && e.Result is Exception) || !result.Success)
                    {
                        ChooseTransition(TransitionType.Exit);
                    }
                    else
                    {
                        ChooseTransition();
                    }
                };

                // RunWorkerCompleted is raised through the synchronization context, if any, of the
                // thread that calls RunWorkerAsync.
                worker.RunWorkerAsync();
            }
        }

        public override string Message => TranslationService.GetTranslation("Bootstrap.Load.Products");
    }
}
