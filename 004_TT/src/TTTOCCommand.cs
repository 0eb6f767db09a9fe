/*
 * Executing it passes itself to the storyboard manager's table-of-contents handler.
 */
namespace TT
{
    public class TTTOCCommand : TTCommand
    {
        protected override void DoExecute(object parameter)
        {
            Singleton<StoryBoardManager>.Instance.SetTOCForCommand(this);
        }
    }
}
