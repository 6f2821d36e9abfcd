/*
 * A Button whose template may add a separate PART_DropDown button, which opens the control's
 * ContextMenu just below the whole control; clicks on the rest raise the normal Click. With no
 * context menu set, the drop-down click is left unhandled and bubbles on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Brinevex.Wpf.Toolkit.Controls
{
    /// <summary>
    /// Button with a drop-down arrow that opens its ContextMenu; the button part clicks as usual.
    /// </summary>
    [TemplatePart(Name = "PART_DropDown", Type = typeof(ButtonBase))]
    public class SplitButton : Button
    {
        static SplitButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (GetTemplateChild("PART_DropDown") is ButtonBase dropDown)
                dropDown.Click += (s, e) =>
                {
                    if (ContextMenu == null)
                        return;

                    ContextMenu.PlacementTarget = this;
                    ContextMenu.Placement = PlacementMode.Bottom;
                    ContextMenu.IsOpen = true;
                    // Marking the click handled stops it from bubbling up to this SplitButton,
                    // where it would also raise the button's own Click.
                    e.Handled = true;
                };
        }
    }
}
