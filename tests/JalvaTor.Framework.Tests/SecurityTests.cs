/*
 * Tests the login and registration side: loading and validating an icod from disk, registering
 * workstations and their icods through StarterManager, creating the first administrator and
 * logging in through Authenticator, and the LoginUserManager checks behind them. Results are read
 * back through the model managers and through GlobalContextService, which holds the current user
 * after a login. Two permission strings set the expected full administrator set and the reduced
 * set a user gets once the workstation's key has expired. Each test starts from a reset database.
 */
using System;
using System.IO;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.security;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util.xml.PojoClasses;
using Xunit;

namespace JalvaTor.Framework.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// The exact, ordered comma-separated list the administrator role must carry; any change in
        /// the order or content of the role data breaks the equality checks.
        /// </summary>
        private const string AdminPermissions = "change_password,ldb_create_archive,ldb_restore_from_archive,arm_modify,cdb_import,frm_contragents,fill_contragent_list,goods_list,fill_goods_list,packages_list,certificate_view,certificate_create,certificate_update,certificate_delete,certificate_print,admin_users,admin_settings,admin_sync,admin_statistics,admin_columns_settings,frm_certificates,frm_search";
        /// <summary>
        /// What LimitAccess leaves: only the password, certificate viewing and printing, and search
        /// entries of the full list.
        /// </summary>
        private const string LimitedPermissions = "change_password,certificate_view,certificate_print,frm_certificates,frm_search";

        public SecurityTests()
        {
            Db.Reset();
        }

        [Fact]
        public void LoadIcodFromDiskRefusesEveryIcod()
        {
            var starter = new StarterManager();
            // A missing path fails with its own message key, not with the validation key.
            var missing = Assert.Throws<AppException>(() => starter.LoadIcodFromDisk("/nonexistent/i.cod"));
            Assert.Equal("error_loading_icod_fromdisk", missing.Message);

            // Four arbitrary bytes can be read but fail validation.
            var madeUp = Assert.Throws<AppException>(() => starter.LoadIcodFromDisk(Db.TempFile(new byte[] { 1, 2, 3, 4 })));
            Assert.Equal(AppExceptionConstants.ERR_VALIDATE_ICOD, madeUp.Message);

            // The test expects even an icod that Db builds with a future expiry to be refused,
            // both by the file loader and by ValidateNewIcod. Registration below goes through
            // AddNewArm and AddNewIcod instead.
            byte[] wellFormed = Db.Icod(1, 2, DateTime.Today.AddYears(1));
            var refused = Assert.Throws<AppException>(() => starter.LoadIcodFromDisk(Db.TempFile(wellFormed)));
            Assert.Equal(AppExceptionConstants.ERR_VALIDATE_ICOD, refused.Message);
            Assert.Throws<AppException>(() => ArmIcodManager.Instance.ValidateNewIcod(wellFormed));
        }

        [Fact]
        public void RegistrationStoresArmIcodAndUpdates()
        {
            var starter = new StarterManager();
            var icod = new IcodInfo { belmevelNr = 15, armNr = 3, belmevelName = "Vitebsk", belmevelNrStr = "015" };
            Arm arm = starter.AddNewArm(icod, "1.2");
            // The second IcodInfo carries only numbers, yet it reuses the chamber found by
            // belmevelNr 15, so both arms share one Belmevel and only one is stored.
            Arm second = starter.AddNewArm(new IcodInfo { belmevelNr = 15, armNr = 4 }, "1.2");
            Assert.Equal(arm.Belmevel.Id, second.Belmevel.Id);
            // The chamber number is kept as the string "015" from belmevelNrStr, while the lookup
            // uses the integer 15.
            Assert.Equal("015", BelmevelManager.Instance.GetBelmevelByNr(15).BelmevelNr);
            Assert.Single(BelmevelManager.Instance.getList().RetList);

            string file = Db.TempFile(new byte[] { 9, 8, 7 });
            // AddNewIcod reads the file's bytes and attaches them to the arm found by chamber 15,
            // arm 3.
            ArmIcod stored = starter.AddNewIcod(icod, file);
            Assert.Equal(new byte[] { 9, 8, 7 }, ArmManager.Instance.GetArmByBelmevelNrArmNr(15, 3).ArmIcod.Icod);
            // Registering again after the file content changes updates the same ArmIcod row (same
            // Id) with the new bytes instead of adding a second row.
            File.WriteAllBytes(file, new byte[] { 6 });
            starter.AddNewIcod(icod, file);
            Arm reloaded = ArmManager.Instance.GetArmByBelmevelNrArmNr(15, 3);
            Assert.Equal(stored.Id, reloaded.ArmIcod.Id);
            Assert.Equal(new byte[] { 6 }, reloaded.ArmIcod.Icod);

            // An arm number with no registered workstation raises AppSyncException rather than
            // creating the arm.
            var noArm = Assert.Throws<AppSyncException>(() => starter.AddNewIcod(new IcodInfo { belmevelNr = 15, armNr = 99 }, file));
            Assert.Equal("error_cantfindarmbyicodtppnrarmnr", noArm.Message);

            // UpdateArm takes the version argument and the chamber name from the new IcodInfo; the
            // new title appears on the arm's Belmevel.
            starter.UpdateArm(reloaded, new IcodInfo { belmevelName = "Vitebsk CCI" }, "1.3");
            Arm updated = ArmManager.Instance.GetArmByBelmevelNrArmNr(15, 3);
            Assert.Equal("1.3", updated.Version);
            Assert.Equal("Vitebsk CCI", updated.Belmevel.Title);
        }

        [Fact]
        public void FirstAdministratorIsCreatedOnce()
        {
            var arm = Db.RegisteredArm(1, 2, DateTime.Today.AddYears(1));
            var authenticator = new Authenticator();
            // With the last argument true, the test expects Authenticate to create this login as
            // an administrator and make it the current user.
            authenticator.Authenticate("admin", "secret", arm, true);
            UserProfile current = GlobalContextService.GetCurrentUser();
            Assert.Equal("admin", current.Login);
            Assert.Equal(1, current.Role.Id);
            Assert.Equal(AdminPermissions, current.Permissions);

            // A second attempt for the same login fails with error_add_adminuser_failed, carrying
            // error_user_already_exists as the inner exception.
            var again = Assert.Throws<AppLoginException>(() => authenticator.Authenticate("admin", "other", arm, true));
            Assert.Equal("error_add_adminuser_failed", again.Message);
            Assert.Equal("error_user_already_exists", again.InnerException.Message);

            // A login made only of whitespace is treated as empty.
            var empty = Assert.Throws<AppLoginException>(() => authenticator.Authenticate("  ", "x", arm, true));
            Assert.Equal("error_login_isempty", empty.Message);
        }

        [Fact]
        public void LoginChecksPasswordAndKeyEndDate()
        {
            var arm = Db.RegisteredArm(1, 2, DateTime.Today.AddYears(1));
            // An ordinary user with role 2, stored directly rather than through Authenticate.
            UserProfileManager.Instance.createModel(new UserProfile("user", "pw", arm) { Role = UserRoleManager.Instance.findModelById(2) });
            var authenticator = new Authenticator();
            bool expired = false;
            int? daysLeft = null;
            authenticator.IcodExpiredFull += (s, e) => expired = true;
            authenticator.IcodBeforeExpired += (s, e) => daysLeft = e.Days;

            // A key that ends a year from now raises neither event, and the user gets role 2's
            // permissions unchanged.
            authenticator.Authenticate("user", "pw", arm, false);
            Assert.Equal(UserRoleManager.Instance.findModelById(2).Permissions, GlobalContextService.GetCurrentUser().Permissions);
            Assert.False(expired);
            Assert.Null(daysLeft);

            var wrong = Assert.Throws<AppLoginException>(() => authenticator.Authenticate("user", "bad", arm, false));
            Assert.Equal("error_authorization_failed", wrong.Message);

            // Changing keyExpiration on the arm object in memory is enough. A key that ended
            // yesterday still allows the login, but it fires IcodExpiredFull and narrows
            // permissions to LimitedPermissions.
            arm.ArmIcod.IcodInfo.keyExpiration = DateTime.Today.AddDays(-1);
            authenticator.Authenticate("user", "pw", arm, false);
            Assert.True(expired);
            Assert.Equal(LimitedPermissions, GlobalContextService.GetCurrentUser().Permissions);

            // An expiry ten days and one hour from now reports e.Days = 10: whole days are
            // counted, and the extra hour keeps the difference above ten while the test runs.
            arm.ArmIcod.IcodInfo.keyExpiration = DateTime.Now.AddDays(10).AddHours(1);
            authenticator.Authenticate("user", "pw", arm, false);
            Assert.Equal(10, daysLeft);
        }

        [Fact]
        public void LoginUserManagerJobs()
        {
            var arm = Db.RegisteredArm(1, 2, DateTime.Today.AddYears(1));
            // A second arm in the same chamber whose key ended yesterday.
            var expiredArm = Db.RegisteredArm(1, 3, DateTime.Today.AddDays(-1));
            var manager = new LoginUserManager();
            var user = new UserProfile("olga", "pw", arm);
            // AssignAdminRole sets role 1 on the object only; createModel then stores the user.
            manager.AssignAdminRole(user);
            Assert.Equal(1, user.Role.Id);
            UserProfileManager.Instance.createModel(user);

            Assert.Equal("olga", manager.GetUser("olga", "pw", arm).Login);
            // The same credentials on the other arm return null instead of the user.
            Assert.Null(manager.GetUser("olga", "pw", expiredArm));
            Assert.True(manager.isUserExists("olga", arm));
            Assert.False(manager.isUserExists("nina", arm));
            Assert.True(manager.HasUsersByArm(arm.Id));
            Assert.False(manager.HasUsersByArm(expiredArm.Id));
            // An arm id that does not exist raises ERR_CANT_FIND_ARM rather than returning false;
            // the same holds for IsValidIcodForArm below.
            Assert.Equal(AppExceptionConstants.ERR_CANT_FIND_ARM, Assert.Throws<AppException>(() => manager.HasUsersByArm(-1)).Message);

            // True for the key that ends next year and false for the one that has already ended.
            Assert.True(manager.IsValidIcodForArm(arm.Id));
            Assert.False(manager.IsValidIcodForArm(expiredArm.Id));
            Assert.Equal(AppExceptionConstants.ERR_CANT_FIND_ARM, Assert.Throws<AppException>(() => manager.IsValidIcodForArm(-1)).Message);

            // InitPermissionsByRole fills Permissions from the role, and LimitAccess then cuts
            // that down to the limited set.
            manager.InitPermissionsByRole(user);
            Assert.Equal(AdminPermissions, user.Permissions);
            manager.LimitAccess(user);
            Assert.Equal(LimitedPermissions, user.Permissions);
        }
    }
}
