/*
 * Exercises the shared database through the library, with each test starting after Db.Reset. The
 * tests check that the NHibernate session manager creates the tables and commits or rolls back
 * transactions. They then cover the model managers' create, update, erase, lookups and filtered,
 * sorted, paged listing, and the arm, sync, schema and user jobs built on them. Direct session
 * work follows one pattern: GetSession, then the work, then CloseSession.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.settings;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using NHibernate.Criterion;
using Xunit;
using Expression = JalvaTor.Framework.util.Expression;

namespace JalvaTor.Framework.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one and each test
        /// starts with the tables that Db.Reset clears emptied.
        /// </summary>
        public DatabaseTests()
        {
            Db.Reset();
        }

        /// <summary>
        /// Gives 1 when a table of that name exists in the public schema and 0 when it does not;
        /// the session is closed in finally even if the query fails.
        /// </summary>
        private static long Count(string table)
        {
            var manager = NHibernateSessionManager.Instance;
            try
            {
                return Convert.ToInt64(manager.GetSession()
                    .CreateSQLQuery("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public' AND table_name = '" + table + "'")
                    .UniqueResult());
            }
            finally
            {
                manager.CloseSession();
            }
        }

        [Fact]
        public void BothInitSessionFactoryOverloadsCreateTheTables()
        {
            // Each half drops the whole schema first, so a count of 1 can only come from tables
            // that InitSessionFactory has just created. The finally block runs Db.Reset to give
            // the following tests their role rows back.
            try
            {
                Db.Sql("DROP SCHEMA public CASCADE; CREATE SCHEMA public;");
                new NHibernateSessionManager().InitSessionFactory();
                Assert.Equal(1, Count("arm"));
                Assert.Equal(1, Count("user_profile"));

                Db.Sql("DROP SCHEMA public CASCADE; CREATE SCHEMA public;");
                // Same check for the overload that is given an assembly, here the test assembly.
                new NHibernateSessionManager().InitSessionFactory(typeof(DatabaseTests).Assembly);
                Assert.Equal(1, Count("arm_sync_info"));
                Assert.Equal(1, Count("xsd_schema"));
            }
            finally
            {
                Db.Reset();
            }
        }

        [Fact]
        public void TransactionsCommitOrRollBack()
        {
            var manager = NHibernateSessionManager.Instance;
            manager.BeginTransaction();
            Assert.True(manager.HasOpenTransaction());
            manager.GetSession().Save(new Belmevel { Idx = 1, Title = "rolled back" });
            // Flush sends the insert inside the open transaction, so the rollback has a written
            // row to undo.
            manager.GetSession().Flush();
            manager.RollbackTransaction();
            Assert.False(manager.HasOpenTransaction());

            manager.BeginTransaction();
            manager.GetSession().Save(new Belmevel { Idx = 2, Title = "kept" });
            manager.GetSession().Flush();
            manager.CommitTransaction();
            manager.CloseSession();

            // Only the committed row is listed, because the rolled-back Idx 1 row never stayed in
            // the table.
            Assert.Equal(new[] { "kept" }, BelmevelManager.Instance.getList().RetList.Select(b => b.Title));
        }

        [Fact]
        public void OrmModelManagerCrud()
        {
            var manager = BelmevelManager.Instance;
            var belmevel = manager.createModel(new Belmevel { Idx = 5, Title = "Minsk" });
            // createModel returns the saved model with its generated Id, so a zero here would mean
            // nothing was stored.
            Assert.NotEqual(0, belmevel.Id);
            belmevel.Title = "Brest";
            manager.updateModel(belmevel);
            Assert.Equal("Brest", manager.findModelById(belmevel.Id).Title);
            manager.eraseModel(belmevel);
            // After eraseModel the lookup gives null rather than an exception.
            Assert.Null(manager.findModelById(belmevel.Id));
            Assert.Empty(manager.getList().RetList);
        }

        [Fact]
        public void OrmModelManagerListsWithJoinFilterSortAndPaging()
        {
            var minsk = BelmevelManager.Instance.createModel(new Belmevel { Idx = 1, Title = "Minsk" });
            var brest = BelmevelManager.Instance.createModel(new Belmevel { Idx = 2, Title = "Brest" });
            foreach (int idx in new[] { 3, 1, 2 })
                ArmManager.Instance.createModel(new Arm { Idx = idx, Belmevel = minsk, Version = "1.0" });
            ArmManager.Instance.createModel(new Arm { Idx = 9, Belmevel = brest, Version = "1.0" });

            // Filters arms through their Belmevel join on Title equal to Minsk, which leaves Idx
            // 3, 1 and 2; Brest's 9 drops out.
            var filter = new List<Expression> { new Expression(Condition.EQ, "Title", true, false, "Belmevel", "Minsk") };
            var sort = new List<SortField> { new SortField("Idx", SortField.Order.desc) };
            // With 2 rows a page and Idx descending, the order is 3, 2, 1: the page holds 3 and 2,
            // while AllRowCount still counts all 3 matches.
            var page = ArmManager.Instance.getList(new Scroller<Arm>(2), filter, sort);
            Assert.Equal(3, page.AllRowCount);
            Assert.Equal(new[] { 3, 2 }, page.RetList.Select(a => a.Idx));

            // A start past the end is pulled back. With 3 rows and 2 a page, StartPos becomes 1,
            // so the page shows positions 1 and 2 of 3, 2, 1, that is 2 and 1.
            var clamped = new Scroller<Arm>(2) { StartPos = 10 };
            ArmManager.Instance.getList(clamped, filter, sort);
            Assert.Equal(1, clamped.StartPos);
            Assert.Equal(new[] { 2, 1 }, clamped.RetList.Select(a => a.Idx));

            var session = NHibernateSessionManager.Instance.GetSession();
            // The overload that takes a ready criteria and no scroller; the arm's Belmevel is read
            // only after CloseSession.
            var byCriteria = ArmManager.Instance.getList(null, session.CreateCriteria(typeof(Arm)).Add(Restrictions.Eq("Idx", 9)));
            NHibernateSessionManager.Instance.CloseSession();
            Assert.Equal("Brest", byCriteria.RetList.Single().Belmevel.Title);
        }

        [Fact]
        public void ArmManagerJobs()
        {
            // Chamber 12 and arm 34, so the stored icod carries belmevelKey key-12-34.
            var arm = Db.RegisteredArm(12, 34, DateTime.Today.AddYears(1));
            var found = ArmManager.Instance.GetArmByBelmevelNrArmNr(12, 34);
            Assert.Equal(arm.Id, found.Id);
            Assert.Null(ArmManager.Instance.GetArmByBelmevelNrArmNr(12, 35));
            // IcodInfo is not stored, so an arm read back from the database has none until
            // LoadArmSettings fills it from the icod.
            Assert.Null(found.ArmIcod.IcodInfo);
            ArmManager.Instance.LoadArmSettings(found);
            Assert.Equal("key-12-34", found.ArmIcod.IcodInfo.armKey);

            Assert.Equal(arm.Id, new ArmManager().GetArm().Id);

            found.Version = "2.1";
            ArmManager.Instance.SaveArmSettings(found);
            Assert.Equal("2.1", ArmManager.Instance.findModelById(arm.Id).Version);
            var session = NHibernateSessionManager.Instance.GetSession();
            // A non-numeric id string fails with FormatException, and the session taken before the
            // call is found closed afterwards.
            Assert.Throws<FormatException>(() => ArmManager.Instance.findModelById("x"));
            Assert.False(session.IsOpen);

            // Both managers find a file version by arm and file name; an unknown name gives null.
            ArmFileVersionManager.Instance.createModel(new ArmFileVersion { Arm = found, FileName = "goods.cod", Clazz = "Goodscod", Version = 4 });
            Assert.Equal(4, ArmManager.Instance.GetArmFileVersion(found, "goods.cod").Version);
            Assert.Null(ArmFileVersionManager.Instance.GetArmFileVersion(found, "other.cod"));

            ArmManager.Instance.Clear();
            Assert.Null(ArmManager.Instance.GetArm());
            Assert.Empty(ArmIcodManager.Instance.getList().RetList);
        }

        [Fact]
        public void BelmevelAndXsdSchemaLookups()
        {
            BelmevelManager.Instance.createModel(new Belmevel { Idx = 7, Title = "Gomel" });
            Assert.Equal("Gomel", BelmevelManager.Instance.GetBelmevelByNr(7).Title);
            Assert.Null(BelmevelManager.Instance.GetBelmevelByNr(8));
            BelmevelManager.Instance.Clear();
            Assert.Null(BelmevelManager.Instance.GetBelmevelByNr(7));

            XsdSchemaManager.Instance.createModel(new XsdSchema
            {
                FileName = "a.xsd", Version = 2, FileContent = AESDecryptor.Encrypt(System.Text.Encoding.UTF8.GetBytes("<xs:schema/>"))
            });
            var schema = XsdSchemaManager.Instance.GetXsdSchemaByFileName("a.xsd");
            Assert.Equal("<xs:schema/>", schema.DecryptedContent);
            Assert.Null(XsdSchemaManager.Instance.GetXsdSchemaByFileName("b.xsd"));
        }

        /// <summary>
        /// Sorts by the number of the workstation that the workstation's icod belongs to, descending.
        /// </summary>
        private class IcodArmSortField : SortField
        {
            /// <summary>
            /// The join path runs from ArmSyncInfo to its Arm, then that arm's ArmIcod, then the
            /// ArmIcod's Arm, whose Idx is the sort key.
            /// </summary>
            public IcodArmSortField() : base("Idx", Order.desc)
            {
                joinModels = new List<string> { "Arm", "ArmIcod", "Arm" };
            }
        }

        [Fact]
        public void ArmSyncInfoLastAndNew()
        {
            var arm = Db.RegisteredArm(1, 2, DateTime.Today.AddYears(1));
            var other = Db.RegisteredArm(3, 4, DateTime.Today.AddYears(1));
            // This arm has no sync rows yet, so there is no last one.
            Assert.Null(ArmSyncInfoManager.Instance.GetLastArmSyncInfo(arm));
            ArmSyncInfoManager.Instance.createModel(new ArmSyncInfo { Arm = arm, LastChangeId = 5, SyncDate = DateTime.Now.AddDays(-2) });
            ArmSyncInfoManager.Instance.createModel(new ArmSyncInfo { Arm = arm, LastChangeId = 9, SyncDate = DateTime.Now.AddDays(-1) });
            ArmSyncInfoManager.Instance.createModel(new ArmSyncInfo { Arm = other, LastChangeId = 77, SyncDate = DateTime.Now });

            // The most recent of this arm's rows is the one with change id 9, created after and
            // dated later than 5; the other arm's newer 77 does not count.
            var last = ArmSyncInfoManager.Instance.GetLastArmSyncInfo(arm);
            Assert.Equal(9, last.LastChangeId);
            // createModel with the previous info adds a row that carries LastChangeId 9 forward
            // and becomes the new last one.
            var created = ArmSyncInfoManager.Instance.createModel(arm, last);
            Assert.Equal(9, created.LastChangeId);
            Assert.Equal(created.Id, ArmSyncInfoManager.Instance.GetLastArmSyncInfo(arm).Id);
            // ArmSyncInfos comes back newest first: the new row, then the earlier 9, then 5.
            Assert.Equal(new[] { 9, 9, 5 }, ArmManager.Instance.findModelById(arm.Id).ArmSyncInfos.Select(i => i.LastChangeId));
            // Sorting by the icod's arm Idx descending puts arm 4's row, which has 77, ahead of
            // arm 2's rows.
            var byIcodArm = ArmSyncInfoManager.Instance.getList(null, null, new List<SortField> { new IcodArmSortField() });
            Assert.Equal(77, byIcodArm.RetList.First().LastChangeId);
        }

        [Fact]
        public void UserProfileManagerJobs()
        {
            var arm = Db.RegisteredArm(1, 2, DateTime.Today.AddYears(1));
            var other = Db.RegisteredArm(3, 4, DateTime.Today.AddYears(1));
            // Role 1 comes from the rows that Data/roles.sql inserts during Db.Reset.
            var admin = UserRoleManager.Instance.findModelById(1);
            var user = UserProfileManager.Instance.createModel(new UserProfile("ivan", "pw", arm) { Role = admin });
            UserProfileManager.Instance.createModel(new UserProfile("petr", "pw", other) { Role = admin });

            // With no stored bytes the load still gives a settings object, and saving then
            // serializes it into SettingsString.
            UserProfileManager.Instance.LoadUserSettings(user);
            Assert.NotNull(user.UserSettings);
            UserProfileManager.Instance.SaveUserSettings(user);
            var stored = UserProfileManager.Instance.findModelById(user.Id);
            Assert.NotEmpty(stored.SettingsString);
            stored.UserSettings = null;
            UserProfileManager.Instance.LoadUserSettings(stored);
            Assert.IsType<UserSettings>(stored.UserSettings);

            // Three bytes that are not serialized settings make the load fail with an AppException
            // whose message is ERR_LOADING_USERSETTINGS.
            stored.SettingsString = new byte[] { 1, 2, 3 };
            var error = Assert.Throws<AppException>(() => UserProfileManager.Instance.LoadUserSettings(stored));
            Assert.Equal(AppExceptionConstants.ERR_LOADING_USERSETTINGS, error.Message);

            // Only users of the given arm are listed; petr belongs to the other arm.
            Assert.Equal(new[] { "ivan" }, UserProfileManager.Instance.GetUserListByArm(arm).Select(u => u.Login));
            // The user was given role 1, and IsHasRole matches that role to Administrator but not
            // to User.
            Assert.True(UserProfileManager.Instance.IsHasRole(user, UserRoleTitle.Administrator));
            Assert.False(UserProfileManager.Instance.IsHasRole(user, UserRoleTitle.User));

            UserProfileManager.Instance.Clear();
            Assert.Empty(UserProfileManager.Instance.getList().RetList);
        }
    }
}
