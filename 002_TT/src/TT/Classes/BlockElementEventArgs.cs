/*
 * Holds the single IBlockElement given to the constructor, unchecked, and BlockElement reads back
 * that same stored reference.
 */
namespace TT.Classes
{
    public class BlockElementEventArgs
    {
        public IBlockElement _BlockElement;
        public BlockElementEventArgs(IBlockElement blockElement)
        {
            _BlockElement = blockElement;
        }

        public IBlockElement BlockElement
        {
            get { return _BlockElement; }
        }
    }
}
