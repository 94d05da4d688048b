namespace Obberio.Models.Tests
{
    public class RolesTests
    {
        [Fact]
        public void BuiltInRoles_LookedUpByIdWithTheirPermissions()
        {
            var observer = BriveviaRoles.GetPermissionModel(BriveviaRoles.Observer.RoleId);

            Assert.True(observer.HasPermissions(UserPermissions.HasAccessToWebsite | UserPermissions.CanAccessSavedResults));
            Assert.False(observer.HasPermissions(UserPermissions.CanCreateDocuments));
            Assert.Equal(5, BriveviaRoles.GetPermissionModelIds().Count());
            Assert.Null(BriveviaRoles.GetPermissionModel(Guid.NewGuid()));
            Assert.NotSame(BriveviaRoles.Admin, BriveviaRoles.Admin);
        }

        [Fact]
        public void Admin_HasAllButFileStorage_AndRoleEqualityIgnoresIt()
        {
            var admin = BriveviaRoles.Admin;

            Assert.All(PermissionsModel.KnownPermissions.Where(p => p != UserPermissions.CanAccessFileStorage), p => Assert.True(admin[p]));
            Assert.False(admin[UserPermissions.CanAccessFileStorage]);

            var withStorage = BriveviaRoles.Admin;
            withStorage[UserPermissions.CanAccessFileStorage] = true;
            Assert.True(admin.RoleEquals(withStorage));
            Assert.False(admin.Equals(withStorage));
            Assert.Throws<ArgumentException>(() => admin[UserPermissions.CanCreateDocuments | UserPermissions.CanLinkDocuments]);
        }

        [Fact]
        public void CustomRoles_ValidityAndPermissions()
        {
            Assert.All(BriveviaCustomRoles.GetRoles(), role => Assert.True(role.IsValid(), role.Name));

            var role = new CustomRole { Id = Guid.NewGuid(), Name = "Importer", CanImportDocuments = true };
            Assert.False(role.IsValid());
            role.CanCreateDocuments = true;
            Assert.True(role.IsValid());

            var infrastructure = BriveviaCustomRoles.GetRole(BriveviaCustomRoles.Infrastructure.Id).ToPermissionsModel();
            Assert.True(infrastructure[UserPermissions.CanAccessLicenseInformation]);
            Assert.False(infrastructure[UserPermissions.CanCreateDocuments]);
            Assert.True(new User(infrastructure).IsInfrastructureRole);
            Assert.Equal("Infraestructura", BriveviaCustomRoles.Infrastructure.GetRoleName("es"));
            Assert.Equal("Infrastructure", BriveviaCustomRoles.Infrastructure.GetRoleName("fr"));
        }

        [Fact]
        public void User_AccessToTagsAndCompanies()
        {
            var user = new User { FullName = "Jean-Luc de la Tour", RegroupmentId = "group" };
            user.Companies.Add(new User.Company { Id = "c1" });

            Assert.True(user.HasAccessToTags(new[] { "any" }));
            user.Permissions.UserTags.Add("north");
            Assert.False(user.HasAccessToTags(new[] { "south" }));
            Assert.True(user.HasAccessToTags(new[] { "south", "north" }));
            Assert.True(user.HasAccessToCompany("c1"));
            Assert.True(user.HasAccessToCompany("group"));
            Assert.False(user.HasAccessToCompany("c2"));
            Assert.Equal("J.-L. D. L. T.", user.GetInitials());
        }
    }
}
