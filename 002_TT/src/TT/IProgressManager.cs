/*
 * Contract for a progress display that shows, changes and hides a message, optionally with a
 * percentage.
 */
namespace TT
{
    public interface IProgressManager
    {
        void ShowMessage(string message, bool showPercent);
        void SetPercent(int percent);
        void ChangeMessage(string message);
        void HideMessage();
        bool IsShowing { get; }
    }
}
