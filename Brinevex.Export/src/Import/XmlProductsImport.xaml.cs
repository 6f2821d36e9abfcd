/*
 * A view registered in the "Products.Import" region that lets the user pick an XML file for the
 * product import; its display name comes from the translation service. Picking a file only stores
 * the path on the view model, whose Import command becomes available once FileName is set.
 */
using Brinevex.Export.ViewModels;
using Brinevex.Modularity;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Brinevex.Export.Import
{
    [RegionAttribute("Products.Import")]
    public partial class XmlProductsImport : UserControl, IVisualPlugin
    {
        public XmlProductsImport()
        {
            InitializeComponent();
        }

        public string DisplayName
        {
            get { return Common.Text.TranslationService.GetTranslation("Management.Products.Import.Xml"); }
        }

        public int DisplayIndex
        {
            get;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// A canceled dialog leaves the current file name as it was.
        /// </summary>
        private void OnSelectFile(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog();
            ofd.Filter = "Xml files (*.xml)|*.xml|All files (*.*)|*.*";

            var result = ofd.ShowDialog();

            if (result == true)
            {
                viewModel.FileName = ofd.FileName;
            }
        }
    }
}
