/*
 * Checks that manifest offsets parse the same under any thread culture.
 */
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace TT.Tests
{
    public class SessionTests
    {
        [Fact]
        public void ManifestOffsetsReadTheSameInACommaCulture()
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German culture writes 12.5 as 12,5, so parsing by the thread culture would not
                // give 12.5.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(12.5, NodeHelper.OffsetFromElement(XElement.Parse("<tocitem offset=\"12.5\"/>")));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
