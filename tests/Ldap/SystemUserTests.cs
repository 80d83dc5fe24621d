/*
 * Tests SystemUser behaviour that depends on services registered in the shared
 * UnityContainerProvider.Instance: admin detection through an AuthProvider and forest lookup
 * through an Active Directory configuration. Each test registers its stub before creating users,
 * because SystemUser resolves the stub when a user is built or queried. The file also checks that
 * data contract serialization writes only data members and that the current user id comes from the
 * thread principal's name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;
using EvneNo.Config;
using EvneNo.Ldap;
using EvneNo.Security;
using EvneNo.Serialization;
using EvneNo.Unity;
using Unity;
using Xunit;

namespace EvneNo.Tests {
    public class SystemUserTests {
        /// <summary>
        /// Stub provider in which only the administrator user name matters. Every role check is
        /// false, and session and sign-in calls do nothing.
        /// </summary>
        private sealed class TestAuthProvider: AuthProvider {
            protected override string AdministratorUserName => "Admin";
            protected override string AdministratorRoleName => "Admins";
            public override string AdministratorUserPassword => null;
            public override bool IsUserInRole(string roleName) => false;
            public override bool IsUserInAnyRole(Guid id) => false;
            public override bool IsUserInRole(Guid id, string roleName) => false;
            public override void Authenticate(Guid userId, bool remember) {}
            public override void LogOff() {}
            public override bool VerifyCurrentSession() => true;
            public override void OnAuthenticate() {}
        }

        /// <summary>
        /// Configuration stub with a no-op change event and a mutable forest list that tests fill
        /// in.
        /// </summary>
        private sealed class TestConfiguration: IActiveDirectoryConfiguration {
            public event PropertyChangedEventHandler PropertyChanged { add {} remove {} }
            public bool IsValid => true;
            public ObservableCollection<Forest> Forests { get; } = new ObservableCollection<Forest>();
            public int SearchTimeout => 0;
        }

        [Fact]
        public void AdminIsTheConfiguredNameInAnyCaseAndStaysCached() {
            UnityContainerProvider.Instance.RegisterInstance<AuthProvider>(new TestAuthProvider());
            // "ADMIN" matches the configured "Admin" with case ignored, and IsAdmin stays true
            // after the name changes.
            var user = new SystemUser(Guid.NewGuid(), "ADMIN", false);
            Assert.True(user.IsAdmin);
            user.Name = "jsmith";
            Assert.True(user.IsAdmin);
            Assert.False(new SystemUser(Guid.NewGuid(), "jsmith", false).IsAdmin);
        }

        [Fact]
        public void DataContractWritesOnlyTheDataMembers() {
            // IsAdmin appears in the XML, but ManagerId is absent even though it is set.
            var xml = new XmlDataContractSerializer<SystemUser>().Write(new SystemUser { IsAdmin = true, ManagerId = Guid.Empty });
            Assert.Contains("<IsAdmin>true</IsAdmin>", xml);
            Assert.DoesNotContain("ManagerId", xml);
        }

        [Theory]
        [InlineData("6f9619ff-8b86-d011-b42d-00c04fc964ff", true)]
        [InlineData("jsmith", false)]
        public void CurrentUserIdIsTheGuidNameOfThePrincipal(string name, bool isGuid) {
            // The principal is saved and restored in finally, so later code on the same thread
            // keeps its original identity.
            var saved = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(name), null);
            try {
                // The id is the principal name parsed as a Guid, or null when the name is not a
                // Guid.
                Assert.Equal(isGuid ? Guid.Parse(name) : (Guid?)null, SystemUser.CurrentUserId);
            } finally {
                Thread.CurrentPrincipal = saved;
            }
        }

        [Fact]
        public void ForestComesFromThePathServerWhileActive() {
            var configuration = new TestConfiguration();
            configuration.Forests.Add(new Forest { Server = "dc1", Active = false });
            configuration.Forests.Add(new Forest { Server = "dc2" });
            UnityContainerProvider.Instance.RegisterInstance<IActiveDirectoryConfiguration>(configuration);
            // DC2:389 matches the active forest dc2, with case and port ignored. The inactive dc1
            // forest is never returned, so its path gives null.
            Assert.Same(configuration.Forests[1], new SystemUser { Path = "LDAP://DC2:389/CN=u,DC=c" }.GetForest());
            Assert.Null(new SystemUser { Path = "LDAP://dc1/CN=u,DC=c" }.GetForest());
        }
    }
}
