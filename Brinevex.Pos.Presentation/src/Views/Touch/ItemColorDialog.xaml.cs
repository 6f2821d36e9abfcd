/*
 * Modal dialog for editing an item's display color and image, plus the event arguments that carry
 * the result. The Item setter stores a clone for editing and keeps the first object assigned as
 * the original. Save persists the clone through ProductFacade, raises ColorChanged with the
 * original item and the new color and image, then sets DialogResult. Choosing or clearing an image
 * changes only the clone and then resets DataContext so the bindings refresh. Failures are logged
 * and published as error notifications.
 */
using System;
using System.Reflection;
using System.Windows;
using Brinevex.Common.Helpers;
using Brinevex.Pos.Common;
using Brinevex.Pos.Common.Events;
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using Brinevex.Pos.Facade;
using Brinevex.Pos.Presentation.Views.Dialogs;

namespace Brinevex.Pos.Presentation.Views.Touch
{
    /// <summary>
    /// Interaction logic for ItemColorDialog.xaml
    /// </summary>
    public partial class ItemColorDialog : ModalDialog
    {
        #region Fields

        private static readonly Brinevex.Common.Logging.ILogger logger = Brinevex.Common.Logging.LoggerFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PosItem _item;
        /// <summary>
        /// Assigned only on the first Item set, so the re-assignment in ResetDataContext never
        /// replaces it.
        /// </summary>
        private PosItem originalItem;
        #endregion

        #region Events

        public event EventHandler<ItemColorChangedEventArgs> ColorChanged;

        #endregion

        #region Constructors

        public ItemColorDialog()
        {
            this.InitializeComponent();

            // The Save routed command is handled by OnSave.
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(System.Windows.Input.ApplicationCommands.Save, this.OnSave));

            // The XAML binds to the dialog's own properties, such as Item.
            this.DataContext = this;
        }


        #endregion

        #region Event Handlers

        private void OnSave(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                Singleton<ProductFacade>.Instance.UpdateVisualAppearance(this.Item);

                // Item is the original object rather than the edited clone, so the listener
                // updates the instance it actually displays.
                ItemColorChangedEventArgs args = new ItemColorChangedEventArgs()
                {
                    Color = this.Item.Color,
                    Item = this.originalItem,
                    Image = this.Item.Image
                };

                this.ColorChanged(this, args);

                // On success the dialog closes with a true result; after an exception it stays
                // open.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);

                Brinevex.Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(ex.Message, NotificationMessageType.Error));
            }
        }

        #endregion

        #region Properties

        public override bool AllowBackdrop
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Write-only; sizes the preview to match the tile that was tapped.
        /// </summary>
        public double ItemHeight
        {
            set
            {
                this.contentControl.Height = value;
            }
        }

        public double ItemWidth
        {
            set
            {
                this.contentControl.Width = value;
            }
        }

        public PosItem Item
        {
            get
            {
                return this._item;
            }
            set
            {
                // use a copy for modification
                this._item = value.Clone() as PosItem;

                if (this.originalItem == null)
                {
                    this.originalItem = value;
                }
            }
        }
        #endregion

        #region Methods

        private void OnSelectImage(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = $"Image files(*.jpg, *.png, *.bmp, *.gif)|*.jpg;*.png;*.bmp;*.gif"
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // The image is resized into a square bound of MaxImageSize.Value on each side.
                    this.Item.Image = ImageHelper.ResizeImage(dlg.FileName, ApplicationData.Instance.MaxImageSize.Value, ApplicationData.Instance.MaxImageSize.Value);

                    this.ResetDataContext();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);

                    Brinevex.Modularity.Infrastructure.Events.EventAggregator.Instance.GetEvent<NotificationEvent>().Publish(new Notification(string.Format(Brinevex.Common.Text.TranslationService.GetTranslation("Layout.Visual.Item.Edit.Image.Error"), ex.Message), NotificationMessageType.Error));
                }
            }
        }

        private void ResetDataContext()
        {
            // ugly but needed: if i don't reset the context, bindings aren't updated.
            this.DataContext = null;

            // Re-assigning clones the clone again. For example, the first set with A gives _item
            // A' and original A; after a reset, _item is A'', a copy of A', and original is still
            // A.
            this.Item = this.Item;

            this.DataContext = this;
        }

        private void OnClearImage(object sender, RoutedEventArgs e)
        {
            this.Item.Image = null;

            this.ResetDataContext();
        }

        #endregion
    }

    /// <summary>
    /// ColorChanged payload: the item to update, plus the new color string and image bytes (null
    /// when the image was cleared).
    /// </summary>
    public class ItemColorChangedEventArgs : EventArgs
    {
        public string Color { get; set; }
        public PosItem Item { get; set; }

        public byte[] Image { get; set; }
    }
}
