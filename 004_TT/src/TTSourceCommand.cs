/*
 * Executing it passes itself to the storyboard manager's code handler.
 */
using System.Collections.Generic;

namespace TT
{
    public class TTSourceCommand : TTCommand
    {
        protected override void DoExecute(object parameter)
        {
            Singleton<StoryBoardManager>.Instance.SetCodeForCommand(this);
        }
        public List<StartPoint> StartPoints
        {
            get
            {
                // A cast, not a conversion: Parameters must be null or a List<StartPoint>.
                return (List<StartPoint>)Parameters;
            }
        }
    }
}
