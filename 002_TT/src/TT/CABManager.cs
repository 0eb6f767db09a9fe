/*
 * Creates one CABer and one DeCABer per manager and always returns those same objects through
 * Compressor and Decompressor.
 */
namespace TT
{
    public class CABManager
    {
        private CABer _caber = new CABer();
        private DeCABer _decaber = new DeCABer();

        public CABManager()
        {

        }

        public CABer Compressor { get { return _caber; } }
        public DeCABer Decompressor { get { return _decaber; } }
    }
}
