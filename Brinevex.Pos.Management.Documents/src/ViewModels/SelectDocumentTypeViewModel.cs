/*
 * Lists the document types from the document service, grouped by category name, so the type dialog
 * can pick one into SelectedItem.
 */
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Brinevex.Pos.Management.Documents.ViewModels
{
    /// <summary>
    /// The document types to create, grouped by their category.
    /// </summary>
    public class SelectDocumentTypeViewModel : ViewModelBase
    {
        private DocumentType _selectedItem;

        /// <summary>
        /// Built once, when the view model is created. Types without a category share one group
        /// whose key is null.
        /// </summary>
        public List<IGrouping<string, DocumentType>> Categories { get; } =
            BrinevexContainer.Resolve<IDocumentService>().GetDocumentTypes().GroupBy(x => x.DocumentCategory?.Name).ToList();

        public DocumentType SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
    }
}
