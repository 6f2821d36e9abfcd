/*
 * Backs a dialog that creates or edits one product group. Name, Color and Image read and write the
 * wrapped ProductGroup, and the image can be chosen from disk (resized first) or cleared. The
 * ProductGroup setter records the parent id and color, so OnSave can later tell what changed.
 * OnSave validates the model and rejects a parent that is the group itself or one of the selected
 * parent's ancestors. It then assigns the selected parent, gives a new group a rank after the
 * current maximum, and saves through IProductService. For an existing group whose parent, color or
 * image changed, it requests a restart. ParentGroup must be set before OnSave runs, because OnSave
 * reads it directly.
 */
using Brinevex.Common.Helpers;
using Brinevex.Common.Logging;
using Brinevex.Common.Text;
using Brinevex.Pos.Common;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Core.Validation;
using Brinevex.Pos.Facade.Services;
using Brinevex.Pos.Management.Products.Views;
using Brinevex.Pos.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brinevex.Pos.Management.Products.ViewModels
{
    public class CreateEditGroupViewModel : ValidatedViewModel
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ProductGroup _productGroup;
        private ProductGroupViewModel _parentGroup;
        private List<ProductGroupViewModel> _productGroups;

        /// <summary>
        /// Parent id recorded when ProductGroup was last assigned. After saving it is compared with
        /// the chosen parent's id.
        /// </summary>
        private object oldParentGroupId;
        /// <summary>
        /// Color recorded on assignment, for the same after-save comparison.
        /// </summary>
        private string oldColor;
        /// <summary>
        /// Set when an image is chosen or cleared. It is one of the three changes that make an
        /// edited group request a restart.
        /// </summary>
        private bool isImageChanged;

        public RelayCommand SelectImage { get; set; }
        public RelayCommand ClearImage { get; set; }

        public CreateEditGroupViewModel() : base()
        {
            SelectImage = new RelayCommand((x) => OnSelectImage());
            // ClearImage is enabled only while the group reports that it has an image.
            ClearImage = new RelayCommand((x) => OnClearImage(), (x) => ProductGroup?.HasImage == true);
        }

        [Pos.Core.RequiredAttribute]
        public string Name
        {
            get
            {
                return ProductGroup?.Name;
            }
            set
            {
                if (ProductGroup != null)
                {
                    ProductGroup.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Color
        {
            get
            {
                return ProductGroup?.Color;
            }
            set
            {
                if (ProductGroup != null)
                {
                    ProductGroup.Color = value;
                    OnPropertyChanged(nameof(Color));
                }
            }
        }

        /// <summary>
        /// The getter creates an empty ProductGroup on first read, so this property never returns
        /// null and the bound properties work before a group is assigned.
        /// </summary>
        public ProductGroup ProductGroup
        {
            get
            {
                if (_productGroup == null)
                {
                    _productGroup = new ProductGroup();
                }

                return _productGroup;
            }
            set
            {
                _productGroup = value;

                // Copy reference so it's possible to compare changes
                this.oldParentGroupId = _productGroup.Group?.Id;
                this.oldColor = ProductGroup?.Color;

                // Every wrapped property reads from the new group, so all of them are re-notified
                // along with ProductGroup.
                OnPropertyChanged(nameof(ProductGroup));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Color));
                OnPropertyChanged(nameof(Image));
            }
        }

        public ProductGroupViewModel ParentGroup
        {
            get
            {
                return _parentGroup;
            }
            set
            {
                _parentGroup = value;
                OnPropertyChanged(nameof(ParentGroup));
            }
        }

        public List<ProductGroupViewModel> ProductGroups
        {
            get
            {
                return _productGroups;
            }
            set
            {
                _productGroups = value;
                OnPropertyChanged(nameof(ProductGroups));
            }
        }

        public byte[] Image
        {
            get
            {
                return ProductGroup?.Image;
            }
            set
            {
                ProductGroup.Image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// Clearing counts as an image change even when no image was set.
        /// </summary>
        private void OnClearImage()
        {
            this.Image = null;
            this.isImageChanged = true;
        }

        private void OnSelectImage()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "Image files(*.jpg, *.png, *.bmp, *.gif)|*.jpg;*.png;*.bmp;*.gif";

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // The same MaxImageSize value limits both width and height. If reading or
                    // resizing throws, Image and isImageChanged stay as they were and a translated
                    // notification shows the error text.
                    this.Image = ImageHelper.ResizeImage(dlg.FileName, ApplicationData.Instance.MaxImageSize.Value, ApplicationData.Instance.MaxImageSize.Value);
                    this.isImageChanged = true;
                }
                catch (Exception exc)
                {
                    logger.Error(exc);

                    base.ShowNotification(string.Format(TranslationService.GetTranslation("Management.Products.Group.Image.Error"), exc.Message), NotificationMessageType.Error);
                }
            }
        }

        /// <summary>
        /// Returns true only when validation passes, the parent is acceptable and the save does not
        /// throw. Every other path shows a notification and returns false.
        /// </summary>
        public bool OnSave()
        {
            var validationResult = ModelValidator.Validate(ProductGroup);

            if (!validationResult.IsValid)
            {
                base.ShowNotification(validationResult.Message, NotificationMessageType.Error);

                return false;
            }

            // A null Id marks a group that has not been stored yet, so it has no place in the tree
            // to conflict with.
            bool isNewProductGroup = ProductGroup.Id == null;

            // For an edit, the group cannot take itself as parent, nor a group whose ancestors
            // include it, because either would create a loop.
            if (!isNewProductGroup)
            {
                // Validate that item can't be parent to itself
                if ((ProductGroup.Id.Equals(ParentGroup.ProductGroup?.Id)) || IsParentOfSelectedParentGroup())
                {
                    base.ShowNotification(TranslationService.GetTranslation("Management.Products.Group.Edit.Error.InvalidParentGroup"), NotificationMessageType.Error);

                    return false;
                }
            }

            logger.Debug("Save product group $" + ProductGroup.Name);

            try
            {
                // The selected parent is written onto the model just before saving. A ParentGroup
                // whose ProductGroup is null makes this a top-level group.
                ProductGroup.Group = ParentGroup.ProductGroup;

                var service = Modularity.Infrastructure.BrinevexContainer.Resolve<IProductService>();

                if (isNewProductGroup)
                {
                    // Set rank
                    var groupRank = service.GetMaxProductGroupRank();

                    // Example: with a current maximum rank of 4 the new group gets 5. When the
                    // maximum is 0 or less, Rank keeps the model's own value.
                    if (groupRank > 0)
                    {
                        ProductGroup.Rank = groupRank + 1;
                    }
                }

                service.Save(ProductGroup);

                // Ids are compared with object Equals, so boxed ids compare by value. A null old
                // id and a null new id count as unchanged; a change from null to any id counts as
                // changed.
                var isParentGroupChanged = ParentGroup.ProductGroup?.Id == null ? oldParentGroupId != null : !ParentGroup.ProductGroup.Id.Equals(oldParentGroupId);
                // Color follows the same null rule: null to null is unchanged, and null to any
                // value is changed. Non-null colors use case-sensitive string Equals.
                var isColorChanged = oldColor == null ? ProductGroup.Color != null : !oldColor.Equals(ProductGroup.Color);

                // New groups never request a restart. Only an edit that moved, recolored or
                // changed the image of a group does.
                if (!isNewProductGroup && (isParentGroupChanged || isColorChanged || this.isImageChanged))
                {
                    OnRestartRequired(true, null);
                }

                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc);

                base.ShowNotification(exc.Message, NotificationMessageType.Error);

                return false;
            }
        }

        /// <summary>
        /// Walks upward from the selected parent's own parent through the ParentGroup links until
        /// it reaches null. It returns true when this group's Id appears on that path, meaning the
        /// chosen parent sits below this group.
        /// </summary>
        private bool IsParentOfSelectedParentGroup()
        {
            var parentGroup = ParentGroup.ParentGroup;

            while (parentGroup != null)
            {
                if (ProductGroup.Id.Equals(parentGroup.ProductGroup?.Id))
                {
                    return true;
                }

                parentGroup = parentGroup.ParentGroup;
            }

            return false;
        }
    }
}
