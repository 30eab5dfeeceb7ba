/*
 * Defines four routed UI commands for a server tree: move up, move down, rename and configure.
 * They are created once in the static constructor and exposed through read-only static properties,
 * so every binding and handler refers to the same instance.
 */
using System.Windows.Input;

namespace MonitoringClient
{
    public class ServerTreeCommands 
    {
        #region constructors
        static ServerTreeCommands()
        {
            // Each command uses the same string for its text and its name, and registers this
            // class as its owner type.
            moveUp = new RoutedUICommand("MoveUp", "MoveUp", typeof(ServerTreeCommands));
            moveDown = new RoutedUICommand("MoveDown", "MoveDown", typeof(ServerTreeCommands));
            rename = new RoutedUICommand("Rename", "Rename", typeof(ServerTreeCommands));
            configure = new RoutedUICommand("Configure", "Configure", typeof(ServerTreeCommands));
        }
        #endregion

        #region private fields
        private static RoutedUICommand moveUp;
        private static RoutedUICommand moveDown;
        private static RoutedUICommand rename;
        private static RoutedUICommand configure;
        #endregion

        #region public properties
        public static RoutedUICommand MoveUp { get { return moveUp; } }
        public static RoutedUICommand MoveDown { get { return moveDown; } }
        public static RoutedUICommand Rename { get { return rename; } }
        public static RoutedUICommand Configure { get { return configure; } }
        #endregion
    }
}
