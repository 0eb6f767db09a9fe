/*
 * Exposes the application's routed UI commands as static properties, each created on first access.
 * Each command's display text and name come from the string resources, with TTCommands as owner
 * type. All nine getters share one lock, so concurrent first reads still build a single instance
 * per command, and every later read returns that instance. Only the exit command is given a
 * keyboard shortcut here.
 */
using System.Windows.Input;
using TT.Properties;

namespace TT
{

    public class TTCommands
    {
        //Thread safe lock for accessing RoutedUIOperation
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Cached instance, null until the getter below first runs.
        /// </summary>
        private static RoutedUICommand exit = null;
        public static RoutedUICommand Exit
        {
            get
            {
                // Both the null check and the creation happen inside the lock, so two threads
                // reading at once still get one instance. The lock is taken on every read, not
                // just the first.
                lock (syncRoot)
                {
                    if (exit == null)
                    {
                        // The third argument makes TTCommands the owner type registered with the
                        // command.
                        exit = new RoutedUICommand(Resources.ExitText, Resources.ExitName, typeof(TTCommands));
                        // Ctrl+Q is the only gesture added in this class; the other commands get
                        // none here.
                        exit.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
                    }
                }
                // Returned after the lock is released; no code shown resets the field, so the
                // value stays the same from here on.
                return exit;
            }
        }

        private static RoutedUICommand minimize = null;
        /// <summary>
        /// Same lazy pattern, with text and name from the resources and no gesture.
        /// </summary>
        public static RoutedUICommand Minimize
        {
            get
            {

                lock (syncRoot)
                {
                    if (minimize == null)
                    {
                        minimize = new RoutedUICommand(Resources.MinimizeText, Resources.MinimizeName, typeof(TTCommands));
                    }
                }
                return minimize;
            }
        }

        private static RoutedUICommand showCode = null;
        public static RoutedUICommand ShowCode
        {
            get
            {

                lock (syncRoot)
                {
                    if (showCode == null)
                    {
                        showCode = new RoutedUICommand(Resources.ShowCodeText, Resources.ShowCodeName, typeof(TTCommands));
                    }
                }
                return showCode;
            }
        }

        private static RoutedUICommand fullScreen = null;
        public static RoutedUICommand FullScreen
        {
            get
            {
                lock (syncRoot)
                {
                    if (fullScreen == null)
                    {
                        fullScreen = new RoutedUICommand(Resources.FullScreenText, Resources.FullScreenName, typeof(TTCommands));
                    }
                }
                return fullScreen;
            }
        }

        private static RoutedUICommand authorMode = null;
        public static RoutedUICommand AuthorMode
        {
            get
            {
                lock (syncRoot)
                {
                    if (authorMode == null)
                    {
                        // Author mode and PlaybackMode are two separate commands, each with its
                        // own resource text and name.
                        authorMode = new RoutedUICommand(Resources.PlayerModeAuthorText, Resources.PlayerModeAuthorName, typeof(TTCommands));
                    }
                }
                return authorMode;
            }
        }

        private static RoutedUICommand playbackMode = null;
        public static RoutedUICommand PlaybackMode
        {
            get
            {
                lock (syncRoot)
                {
                    if (playbackMode == null)
                    {
                        playbackMode = new RoutedUICommand(Resources.PlayerModePlaybackText, Resources.PlayerModePlaybackName, typeof(TTCommands));
                    }
                }
                return playbackMode;
            }
        }

        private static RoutedUICommand publish = null;
        public static RoutedUICommand Publish
        {
            get
            {
                lock (syncRoot)
                {
                    if (publish == null)
                    {
                        publish = new RoutedUICommand(Resources.PublishText, Resources.PublishName, typeof(TTCommands));
                    }
                }
                return publish;
            }
        }

        private static RoutedUICommand validate = null;
        public static RoutedUICommand Validate
        {
            get
            {
                lock (syncRoot)
                {
                    if (validate == null)
                    {
                        validate = new RoutedUICommand(Resources.ValidateText, Resources.ValidateName, typeof(TTCommands));
                    }
                }
                return validate;
            }
        }

        private static RoutedUICommand unpack = null;
        public static RoutedUICommand Unpack
        {
            get
            {
                lock (syncRoot)
                {
                    if (unpack == null)
                    {
                        unpack = new RoutedUICommand(Resources.UnpackText, Resources.UnpackName, typeof(TTCommands));
                    }
                }

                // Every getter hands out one instance per command on each call, which matters
                // because WPF matches command bindings to routed commands by reference.
                return unpack;
            }
        }
    }
}
