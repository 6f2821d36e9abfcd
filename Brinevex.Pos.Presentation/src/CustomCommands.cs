/*
 * Holds two routed commands, Edit and CloseAnnouncement, as single static instances owned by
 * CustomCommands, so every binding and handler refers to the same command object.
 */
using System.Windows.Input;

namespace Brinevex.Pos.Presentation
{
    public static class CustomCommands
    {
        private static readonly RoutedCommand _edit = new RoutedCommand("Edit", typeof(CustomCommands));
        public static RoutedCommand Edit { get { return _edit; } }

        private static readonly RoutedCommand _closeAnnouncement = new RoutedCommand("CloseAnnouncement", typeof(CustomCommands));
        public static RoutedCommand CloseAnnouncement { get { return _closeAnnouncement; } }
    }
}
