/*
 * Exports all product groups and products to an XML file chosen in a save dialog. Export puts the
 * groups returned by the product service under a new unnamed root group and indexes them by Id. It
 * then adds each product to the Items of its group, or to the root when it has none, and
 * serializes the root with Product as an extra known type. Failures are logged, shown through a
 * notification event and reported as a canceled result. The two Flatten helpers turn a tree of
 * items into one sequence.
 */
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Products;
using Brinevex.Pos.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Brinevex.Export
{
    public class XmlProductsExport : IExportPlugin
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static Geometry _icon;

        /// <summary>
        /// Runs once for the type, so every instance returns the same frozen Geometry.
        /// </summary>
        static XmlProductsExport()
        {
            _icon = Geometry.Parse("M22 6v16h-20v-16h20zm2-6h-24v24h24v-24zm-11 11v1.649l3.229 1.351-3.229 1.347v1.653l5-2.201v-1.599l-5-2.2zm-7 2.201v1.599l5 2.2v-1.653l-3.229-1.347 3.229-1.351v-1.649l-5 2.201z");
            _icon.Freeze();
        }

        private IProductService ProductService
        {
            get { return BrinevexContainer.Resolve<IProductService>(); }
        }

        /// <summary>
        /// Has no setter or initializer, so it always reads 0.
        /// </summary>
        public int DisplayIndex
        {
            get;
        }

        public string DisplayName
        {
            get { return "XML"; }
        }

        public Geometry Icon
        {
            get
            {
                return _icon;
            }
        }

        public void Initialize()
        {
            // nothing
        }

        /// <summary>
        /// Flattens an IEnumerable.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(IEnumerable<T> source, Func<T, IEnumerable<T>> childPropertySelector)
        {
            // Adapts a selector that looks only at the item to the two-argument form and ignores
            // the sequence argument.
            return Flatten(source, (itemBeingFlattened, objectsBeingFlattened) => childPropertySelector(itemBeingFlattened));
        }

        /// <summary>
        /// Flattens an IEnumerable.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(IEnumerable<T> source, Func<T, IEnumerable<T>, IEnumerable<T>> childPropertySelector)
        {
            // Yields every item of source first, then the flattened children of each item whose
            // selector does not return null. With A holding B, B holding C, and a sibling D, the
            // order is A, D, B, C. The selector runs twice per item, and nothing is evaluated
            // until the result is enumerated.
            return source.Concat(
                source.Where(item => childPropertySelector(item, source) != null)
                      .SelectMany(itemBeingFlattened => Flatten(childPropertySelector(itemBeingFlattened, source), childPropertySelector)));
        }

        public ExportProductsResult Export()
        {
            var result = new ExportProductsResult();

            var dlg = new SaveFileDialog
            {
                FileName = "products",
                AddExtension = true,
                DefaultExt = "xml",
                Filter = "XML files(*.xml)|*.xml|All files (*.*)|*.*"
            };

            // Show save file dialog box
            var saveResult = dlg.ShowDialog();

            // Process save file dialog box results
            if (saveResult == true)
            {
                try
                {
                    // Save document
                    var products = ProductService.GetProducts();

                    var groups = ProductService.GetProductGroups();

                    var root = new ProductGroup();
                    root.Items = groups.Cast<PosItem>().ToList();

                    // The root's Items hold only the service's groups at this point, so
                    // Cast<ProductGroup> succeeds on them.
                    var groupsFlatten = root.Items.Cast<ProductGroup>().Flatten(x => x.Items.Cast<ProductGroup>());

                    // ToDictionary enumerates the groups now, before any product is added to an
                    // Items list below, and throws if two groups share an Id.
                    var groupsDictionary = groupsFlatten.ToDictionary(x => x.Id);

                    foreach (Product product in products)
                    {
                        if (product.Group != null)
                        {
                            // The indexer throws KeyNotFoundException when the product's group Id
                            // is not among the indexed groups, which ends the export through the
                            // catch below.
                            groupsDictionary[product.Group.Id].Items.Add(product);
                        }
                        else
                        {
                            root.Items.Add(product);
                        }
                    }

                    // Product is passed as an extra known type, matching what the XML import
                    // passes to Serializer.FromFile.
                    Serializer.ToFile(dlg.FileName, root, new[] { typeof(Product) });

                    result.IsCompleted = true;

                    return result;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    // Here the error is shown through NotificationEvent and the result is marked
                    // canceled, with HasErrors and ErrorMessage left unset.
                    EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));

                    result.IsCanceled = true;
                    return result;
                }
            }
            else
            {
                result.IsCanceled = true;
                return result;
            }
        }
    }
}
