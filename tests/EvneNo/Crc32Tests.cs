/*
 * Feeds the nine ASCII digits in two blocks of 4 and 5 bytes to reach the CRC-32C check value,
 * then reuses the same instance for ComputeHash, which must give the same result.
 */
using System.Text;
using Xunit;

namespace EvneNo.Tests {
    public class Crc32Tests {
        [Fact]
        public void ComputesCrc32CAcrossBlocksAndOnReuse() {
            var crc = new Crc32();
            var data = Encoding.ASCII.GetBytes("123456789");
            crc.TransformBlock(data, 0, 4, null, 0);
            crc.TransformFinalBlock(data, 4, 5);
            Assert.Equal(0xE3069283u, crc.CrcValue);
            Assert.Equal("E3069283", ConversionHelper.BytesToHexString(crc.ComputeHash(data)).ToUpperInvariant());
        }
    }
}
