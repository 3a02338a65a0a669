/*
 * Checks the compression helpers in FenlaVex.Common.Common. A byte array must survive Compress and
 * then Uncompress, given the original length. A file must survive the path overloads, each of
 * which returns a positive number. Uncompressing into a buffer smaller than the data must throw a
 * plain Exception with a fixed message.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class CommonTests
    {
        [Fact]
        public void CompressThenUncompressGivesTheDataBack()
        {
            // The 5000 bytes repeat the cycle 0 to 6, so the data is repetitive enough that the
            // packed form must come out shorter; Uncompress is told the original length of 5000.
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            byte[] packed = FenlaVex.Common.Common.Compress(data);

            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, FenlaVex.Common.Common.Uncompress(packed, data.Length));
        }

        [Fact]
        public void CompressAndUncompressOfFilesRoundTrip()
        {
            string src = Path.GetTempFileName(), packed = Path.GetTempFileName(), back = Path.GetTempFileName();
            File.WriteAllText(src, new string('x', 3000));

            Assert.True(FenlaVex.Common.Common.Compress(src, packed) > 0);
            Assert.True(FenlaVex.Common.Common.Uncompress(packed, back) > 0);
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(back));
        }

        [Fact]
        public void UncompressIntoTooSmallABufferSaysSo()
        {
            // The 1000 zero bytes unpack to 1000 bytes, far more than the 10 allowed, and
            // Assert.Throws matches only the exact type System.Exception, not a subclass.
            byte[] packed = FenlaVex.Common.Common.Compress(new byte[1000]);
            Assert.Equal("Buffer is too small", Assert.Throws<System.Exception>(() => FenlaVex.Common.Common.Uncompress(packed, 10)).Message);
        }
    }
}
