/*
 * Carries one IBlockElement as event data; the constructor stores it in a public field that the
 * property returns.
 */
namespace TT.Classes
{
    public class BlockElementDroppedArgs
    {
        public IBlockElement _BlockElement;
        public BlockElementDroppedArgs(IBlockElement blockElement)
        {
            _BlockElement = blockElement;
        }

        public IBlockElement BlockElement
        {
            get { return _BlockElement; }
        }
    }
}
