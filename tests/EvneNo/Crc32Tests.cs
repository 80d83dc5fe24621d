using System.Text;
using Xunit;

namespace EvneNo.Tests {
    public class Crc32Tests {
        [Fact]
        public void ComputesCrc32C() {
            var hash = new Crc32().ComputeHash(Encoding.ASCII.GetBytes("123456789"));
            Assert.Equal("E3069283", ConversionHelper.BytesToHexString(hash).ToUpperInvariant());
        }
    }
}
