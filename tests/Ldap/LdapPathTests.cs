/*
 * Tests LdapHelper path parsing, splitting, ancestor matching and DN joining, plus private
 * filter-value escaping reached through reflection. It also covers forest lookup by server name,
 * and cloning and value equality of Forest.
 */
using System.Collections.Generic;
using System.Reflection;
using EvneNo.Ldap;
using Xunit;

namespace EvneNo.Tests {
    public class LdapPathTests {
        [Fact]
        public void HelperTakesServerAndDNFromPaths() {
            // The scheme is matched in any case, and the port and trailing path are removed from
            // the server part.
            Assert.Equal("dc1", LdapHelper.GetServerPart("ldap://dc1:636/CN=u,DC=c/"));
            // When the part after the scheme is a DN rather than a host, there is no server part.
            Assert.Null(LdapHelper.GetServerPart("LDAP://CN=u,DC=c"));
            Assert.Equal("CN=u,DC=c", LdapHelper.TrimHost("LDAP://dc1/CN=u,DC=c"));
            // Hosts are ignored, and the root DN is removed case-insensitively: DC=c matches DC=C.
            Assert.Equal("CN=u,OU=x", LdapHelper.GetRelativePathFromAbsolutePaths("LDAP://dc1/DC=c", "LDAP://dc2/CN=u,OU=x,DC=C"));
        }

        [Theory]
        [InlineData("LDAP://dc1/DC=c", LdapPathRootType.Ldap)]
        [InlineData("GC://dc1", LdapPathRootType.GC)]
        [InlineData("CN=u,DC=c", LdapPathRootType.None)]
        [InlineData("GCooper", LdapPathRootType.None)]
        [InlineData("LDAPadmin", LdapPathRootType.None)]
        public void DetectsRootType(string path, LdapPathRootType expected) {
            Assert.Equal(expected, LdapHelper.GetPathRootType(path));
        }

        [Fact]
        public void SplitsPathsRootFirstAndMatchesAncestors() {
            // RDNs come back root first and lowercased, and an escaped comma stays inside its RDN.
            Assert.Equal(new[] { "dc=c", "ou=x", "cn=a\\, b" }, LdapHelper.SplitLdapPath("CN=a\\, b,OU=X,DC=c"));
            // An entry is included when any listed container is an ancestor, with case ignored.
            Assert.True(LdapHelper.IsIncluded("CN=u,OU=X,DC=c", new[] { "OU=y,DC=c", "ou=x,dc=c" }));
            Assert.False(LdapHelper.IsIncluded("CN=u,OU=Z,DC=c", new[] { "OU=y,DC=c" }));
            // With false, the immediate parent container does not count as including the entry.
            Assert.False(LdapHelper.IsIncluded("CN=u,OU=X,DC=c", new[] { "OU=X,DC=c" }, false));
            // Empty and null pieces are skipped before joining with commas.
            Assert.Equal("OU=A,DC=x", LdapHelper.JoinDNs(new[] { "OU=A", "", null, "DC=x" }));
        }

        [Theory]
        [InlineData("j*smith(x)", true, "j\\2Asmith\\28x\\29")]
        [InlineData("a\\2Ab*(", false, "a\\2Ab*\\28")]
        [InlineData("a\\b", false, "a\\5Cb")]
        public void EscapesFilterValues(string value, bool escapeWildChar, string expected) {
            // The escaper is private and static, so it is fetched by reflection, with the (string,
            // bool) overload chosen explicitly.
            var escape = typeof(ADSystemUsersServiceBase).GetMethod("GetEscapedFilterValue", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(string), typeof(bool) }, null);
            Assert.Equal(expected, escape.Invoke(null, new object[] { value, escapeWildChar }));
        }

        [Fact]
        public void FindsForestForPath() {
            var forests = new ForestInfoCollection {
                new ForestInfo(new Forest { Server = "dc1.corp:636" }, null), new ForestInfo(new Forest { Server = "dc2" }, null)
            };
            bool absolute;
            // A host in an absolute path is matched case-insensitively and without the configured
            // port, and absolute reports that the path carried a host.
            Assert.Same(forests[1], forests.FindForPath(new NameStringValuePair(null, "LDAP://DC2/CN=u,DC=c"), out absolute));
            Assert.True(absolute);
            // A server name given separately with a relative DN finds its forest, with absolute
            // false. With no server at all, the lookup yields null.
            Assert.Same(forests[0], forests.FindForPath(new NameStringValuePair("DC1.corp", "CN=u,DC=c"), out absolute));
            Assert.False(absolute);
            Assert.Null(forests.FindForPath(new NameStringValuePair(null, "CN=u"), out absolute));
        }

        [Fact]
        public void ClonedForestsCompareByValue() {
            var forest = new Forest { Name = "corp", Server = "dc1", UsersPaths = "OU=x,DC=c", Active = false };
            var clone = forest.Clone();
            // A clone compares equal through the list Compare. Changing UserNameAttr afterwards
            // makes Equals false, so that field takes part in equality.
            Assert.True(new List<Forest> { forest }.Compare(new List<Forest> { clone }));
            clone.UserNameAttr = LdapHelper.SamAccountName;
            Assert.NotEqual(forest, clone);
        }
    }
}
