/*
 * Executing it passes itself to the storyboard manager's highlight handler.
 */
namespace TT
{
    public class TTHighlightCommand : TTCommand
    {
        protected override void DoExecute(object parameter)
        {
            Singleton<StoryBoardManager>.Instance.SetHighlightForCommand(this);
        }
    }
}
