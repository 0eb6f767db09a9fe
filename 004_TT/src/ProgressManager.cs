namespace TT
{
    /// <summary>
    /// Shows progress messages in the main window's Progress control; it may be called from any
    /// thread, since the control marshals to its own.
    /// </summary>
    public class ProgressManager : IProgressManager
    {
        private Progress _progress;

        public void Init(Progress progress)
        {
            _progress = progress;
        }

        public void ShowMessage(string message, bool showPercent)
        {
            _progress.ShowMessage(message, showPercent);
        }

        public void SetPercent(int percent)
        {
            _progress.SetPercent(percent);
        }

        public void ChangeMessage(string message)
        {
            _progress.ChangeMessage(message);
        }

        public void HideMessage()
        {
            _progress.HideMessage();
        }

        public bool IsShowing
        {
            get { return (bool)_progress.Dispatcher.Invoke(new System.Func<bool>(() => _progress.IsShowing)); }
        }
    }
}
