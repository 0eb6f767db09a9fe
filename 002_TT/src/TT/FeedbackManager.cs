using System;
using System.Runtime.CompilerServices;
using System.Windows;
using TT.Properties;

namespace TT
{
    /// <summary>
    /// Shows messages to the user. Calls from worker threads are passed to the application's UI
    /// thread, so the message box has the main window as its owner.
    /// </summary>
    public class FeedbackManager
    {
        /// <summary>
        /// The methods that call Show stay out of line, so that code compiled where WPF is absent
        /// (the update install under mono) loads no WPF type until a message is really shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowErrorMessage(string title, string message)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowErrorMessageFmt(string title, string format, params object[] args)
        {
            ShowErrorMessage(title, String.Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowWarningMessage(string title, string message)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowWarningMessageFmt(string title, string format, params object[] args)
        {
            ShowWarningMessage(title, String.Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowInfoMessage(string title, string message)
        {
            Show(title, message, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void ShowException(Exception ex)
        {
            ShowException(Resources.UnhandledExceptionTitle, ex.GetType().Name, ex);
        }

        public void ShowException(string title, string message, Exception ex)
        {
            ShowErrorMessage(title, message + Environment.NewLine + ex.Message);
        }

        /// <summary>
        /// Asks a yes/no/cancel question and returns the answer.
        /// </summary>
        public MessageBoxResult ConfirmCancelFmt(string title, string format, params object[] args)
        {
            return Show(title, String.Format(format, args), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }

        private MessageBoxResult Show(string title, string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            Application app = Application.Current;
            if (app == null)
            {
                return MessageBox.Show(message, title, buttons, image);
            }
            if (!app.Dispatcher.CheckAccess())
            {
                return (MessageBoxResult)app.Dispatcher.Invoke(new Func<MessageBoxResult>(() => Show(title, message, buttons, image)));
            }
            return app.MainWindow != null && app.MainWindow.IsVisible
                ? MessageBox.Show(app.MainWindow, message, title, buttons, image)
                : MessageBox.Show(message, title, buttons, image);
        }
    }
}
