/*
 * Imports products from a chosen XML file. The file is read into a ProductGroup tree, existing
 * groups are matched by their slash-separated path, barcode ids are cleared, and the tree is
 * passed to the product service. The work runs on a BackgroundWorker while IsBusy is true, which
 * also disables the Import command. On completion it either shows the error, or marks the import
 * done, announces it and asks for a restart.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Modularity.Infrastructure.Events;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Models.Import;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Products;
using Brinevex.Pos.ViewModels;
using System.ComponentModel;
using System.Linq;

namespace Brinevex.Export.ViewModels
{
    public class XmlImportViewModel : ViewModelBase
    {
        private string _fileName;
        private bool _isImportCompleted;
        private ProductsImportResult _importResult;

        private IProductService ProductService
        {
            get
            {
                return BrinevexContainer.Resolve<IProductService>();
            }
        }

        public RelayCommand Import
        {
            get; set;
        }

        /// <summary>
        /// Looks up stored groups by path for CheckExistingGroup; one instance serves the whole
        /// life of the view model.
        /// </summary>
        private ProductGroupResolver productGroupResolver = new ProductGroupResolver();

        public XmlImportViewModel()
        {
            // The command can run only when no import is in progress and a file name is set.
            Import = new RelayCommand(x => OnImport(), x => !IsBusy && !string.IsNullOrEmpty(FileName));
        }

        private void OnImport()
        {
            IsBusy = true;

            using (var worker = new BackgroundWorker())
            {
                worker.DoWork += (sender, e) =>
                {
                    // Product is passed as an extra known type, the same list XmlProductsExport
                    // uses when writing the file.
                    var group = Serializer.FromFile<ProductGroup>(FileName, new[] { typeof(Product) });

                    //filter out root products; each product not inside a group wil be imported to root group
                    foreach (ProductGroup subgroup in group.Items.Where(x => x.IsGroup))
                    {
                        // Top-level subgroups get a null parent, and their path starts at their
                        // own name.
                        CheckExistingGroup(subgroup, null);
                    }

                    // fix barcodes, some exports may contain barcode ids, so we need to clean them for import
                    CleanBarcodeIds(group);

                    // Set inside DoWork, so it is assigned before RunWorkerCompleted runs.
                    ImportResult = ProductService.Import(group);
                };

                // An exception thrown in DoWork arrives here as e.Error instead of escaping the
                // worker.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        ShowNotification(e.Error.Message, NotificationMessageType.Error);
                    }
                    else
                    {
                        IsImportCompleted = true;

                        EventAggregator.Instance.GetEvent<ImportCompleteEvent>().Publish(true);
                        OnRestartRequired(true);
                    }

                    // Reset in both branches so the Import command can run again.
                    IsBusy = false;
                };

                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Walks the tree depth first and clears the barcode Id of every product at any depth.
        /// Items that are neither Product nor ProductGroup are skipped.
        /// </summary>
        private void CleanBarcodeIds(ProductGroup group)
        {
            foreach (PosItem item in group.Items)
            {
                if (item is Product)
                {
                    ((Product)item).Barcodes.ForEach(x => x.Id = null);
                }
                else if (item is ProductGroup)
                {
                    CleanBarcodeIds((ProductGroup)item);
                }
            }
        }

        /// <summary>
        /// Builds the group's path from its ancestors' names; "Drinks" gives "Drinks", and its
        /// child "Hot" gives "Drinks/Hot". It then links the group to its parent and takes the Id
        /// of the stored group with that path before recursing into subgroups.
        /// </summary>
        private void CheckExistingGroup(ProductGroup group, ProductGroup parent, string parentPath = null)
        {
            var path = string.IsNullOrEmpty(parentPath) ? group.Name : parentPath + "/" + group.Name;

            group.Group = parent;

            var dbGroup = productGroupResolver.GetByPath(path);

            // Any Id read from the file is overwritten, so matching is by path only, and the Id is
            // null when no stored group has that path.
            group.Id = dbGroup != null ? dbGroup.Id : null;

            foreach (ProductGroup subgroup in group.Items.Where(x => x.IsGroup))
            {
                CheckExistingGroup(subgroup, group, path);
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public bool IsImportCompleted
        {
            get
            {
                return _isImportCompleted;
            }
            set
            {
                _isImportCompleted = value;
                OnPropertyChanged("IsImportCompleted");
            }
        }

        public ProductsImportResult ImportResult
        {
            get
            {
                return _importResult;
            }
            set
            {
                _importResult = value;
                OnPropertyChanged("ImportResult");
            }
        }
    }
}
