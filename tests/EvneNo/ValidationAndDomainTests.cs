/*
 * Tests IDataErrorInfo messages from a SqlColumn length limit and the life cycle of an object
 * hosted in a separate AppDomain.
 */
using System;
using System.ComponentModel;
using System.Data;
using DatabaseSizeEstimator;
using Xunit;

namespace EvneNo.Tests {
    public class ValidationAndDomainTests {
        /// <summary>
        /// Probe derives from MarshalByRefObject, so calls through the proxy run in the isolated
        /// domain and report that domain's name.
        /// </summary>
        public class Probe: MarshalByRefObject {
            public string DomainName => AppDomain.CurrentDomain.FriendlyName;
        }

        [Theory]
        [InlineData(10, null)]
        [InlineData(11, "The maximum value is 10")]
        public void ValidationMessagesReachTheView(int estimate, string error) {
            var column = new SqlColumn(new SqlTable("T"), "Name", SqlDbType.NVarChar, max: 10) { VariableSizeEstimate = estimate };
            Assert.Equal(error, ((IDataErrorInfo)column)["VariableSizeEstimate"]);
        }

        [Fact]
        public void IsolatedDomainRunsInOwnDomainUntilDisposed() {
            var domain = new IsolatedDomain<Probe>();
            var probe = domain.Value;
            Assert.StartsWith("Isolated:", probe.DomainName);
            domain.Dispose();
            // After Dispose, calls through the old proxy fail, and a second Dispose must not
            // throw.
            Assert.ThrowsAny<Exception>(() => probe.DomainName);
            domain.Dispose();
        }
    }
}
