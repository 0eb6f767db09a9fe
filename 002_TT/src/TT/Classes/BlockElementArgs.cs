/*
 * Declares delegate types for block element click and drop events, and the Initiator enumeration.
 */
namespace TT.Classes
{
    public delegate void BlockElementEventHandler(object sender, BlockElementEventArgs e);
    public delegate void BlockElementDroppedHandler(object sender, BlockElementDroppedArgs e);
}

namespace TT
{
    public enum Initiator { None, StoryboardManager, TOC, TimeLine }
}
