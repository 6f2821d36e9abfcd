/*
 * Exposes three shared RoutedUICommands for full screen, sound toggling and key input, each built
 * once with its display text and name so every binding and handler refers to the same instance.
 */
using Brinevex.Pos.Common.Properties;
using System.Windows.Input;

namespace Brinevex.Pos.Common
{
    public static class PosCommands
    {
        /// <summary>
        /// The first argument is the text a UI shows for the command, the second its name, and the
        /// third the owning type.
        /// </summary>
        static readonly RoutedUICommand fullScreenCommand = new RoutedUICommand("Toggle full screen", "FullScreen", typeof(PosCommands));
        static readonly RoutedUICommand toggleSoundCommand = new RoutedUICommand("Toggle sounds", "ToggleSound", typeof(PosCommands));
        static readonly RoutedUICommand inputKeyCommand = new RoutedUICommand("Input command", "InputKey", typeof(PosCommands));

        public static RoutedUICommand FullScreen
        {
            get { return fullScreenCommand; }
        }

        public static RoutedUICommand ToggleSound
        {
            get { return toggleSoundCommand; }
        }

        public static RoutedUICommand InputKey
        {
            get { return inputKeyCommand; }
        }
    }
}
