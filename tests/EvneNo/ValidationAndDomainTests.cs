using System;
using System.ComponentModel.DataAnnotations;
using Xunit;

namespace EvneNo.Tests {
    public class ValidationAndDomainTests {
        public class Probe: MarshalByRefObject {
            public string DomainName => AppDomain.CurrentDomain.FriendlyName;
        }

        class RequiredText: BaseValidationAttribute {
            protected override string GetError(object value, ValidationContext context) {
                return GetFieldRequiredError(value, context) ?? (((string)value).Trim().Length == 0 ? GetFieldInvalid(context) : null);
            }
        }

        [Theory]
        [InlineData(null, "The User name field is required.")]
        [InlineData("", "The User name field is required.")]
        [InlineData("  ", "The User name field is invalid.")]
        [InlineData("ann", null)]
        public void ValidationMessagesNameTheField(string value, string error) {
            var context = new ValidationContext(new object()) { MemberName = "Name", DisplayName = "User name" };
            var result = new RequiredText().GetValidationResult(value, context);
            Assert.Equal(error, result?.ErrorMessage);
            if(result != null) {
                Assert.Equal(new[] { "Name" }, result.MemberNames);
            }
        }

        [Fact]
        public void IsolatedDomainRunsInOwnDomainUntilDisposed() {
            var domain = new IsolatedDomain<Probe>();
            var probe = domain.Value;
            Assert.StartsWith("Isolated:", probe.DomainName);
            domain.Dispose();
            Assert.ThrowsAny<Exception>(() => probe.DomainName);
            domain.Dispose();
        }
    }
}
