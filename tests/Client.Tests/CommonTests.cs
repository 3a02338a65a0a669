using System.IO;
using System.Linq;
using Xunit;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    public class CommonTests
    {
        [Fact]
        public void Compress_then_Uncompress_gives_the_data_back()
        {
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            byte[] packed = FenlaVex.Common.Common.Compress(data);

            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, FenlaVex.Common.Common.Uncompress(packed, data.Length));
        }

        [Fact]
        public void Compress_and_Uncompress_of_files_round_trip()
        {
            string src = Path.GetTempFileName(), packed = Path.GetTempFileName(), back = Path.GetTempFileName();
            File.WriteAllText(src, new string('x', 3000));

            Assert.True(FenlaVex.Common.Common.Compress(src, packed) > 0);
            Assert.True(FenlaVex.Common.Common.Uncompress(packed, back) > 0);
            Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(back));
        }

        [Fact]
        public void Uncompress_into_too_small_a_buffer_says_so()
        {
            byte[] packed = FenlaVex.Common.Common.Compress(new byte[1000]);
            Assert.Equal("Buffer is too small", Assert.Throws<System.Exception>(() => FenlaVex.Common.Common.Uncompress(packed, 10)).Message);
        }
    }
}
