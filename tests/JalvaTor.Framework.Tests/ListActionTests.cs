/*
 * Exercises the framework's list actions against the test database, which Db.Reset resets before
 * each test: filtering through named expressions, sorting (including a sort on a joined model),
 * paging by a row count, and creating, updating, erasing and clearing models. Two nested
 * subclasses extend the stock actions by adding an expression or a sort field in their
 * constructors. Each test builds its rows through the managers' Instance singletons, then reads
 * them back through an action's getList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalvaTor.Framework.action;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using Xunit;

namespace JalvaTor.Framework.Tests
{
    public class ListActionTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so resetting here gives every
        /// test its own starting data.
        /// </summary>
        public ListActionTests()
        {
            Db.Reset();
        }

        /// <summary>
        /// The application's list of schemas, with a filter by file name.
        /// </summary>
        private class FilteredXsdSchemaListAction : XsdSchemaListAction
        {
            public FilteredXsdSchemaListAction()
            {
                // LIKEALL on FileName lets a partial value such as "hello" match
                // "helloResponse.xsd"; the key "FileName" is what getExpression and
                // getExpressionValue look up.
                expressions["FileName"] = new Expression(Condition.LIKEALL, "FileName");
            }
        }

        /// <summary>
        /// The application's list of workstations filtered and sorted by their chamber's title.
        /// </summary>
        private class ArmByBelmevelListAction : ArmListAction
        {
            /// <summary>
            /// Sorts on Title, with joinModels naming Belmevel so that the chamber's title is used
            /// rather than a field of the workstation.
            /// </summary>
            private class BelmevelSortField : SortField
            {
                public BelmevelSortField() : base("Title")
                {
                    joinModels = new List<string> { "Belmevel" };
                }
            }

            public ArmByBelmevelListAction()
            {
                // The test expects this filter to keep only chambers whose title contains an "s",
                // so Brest and Minsk pass and Gomel does not.
                expressions["Belmevel"] = new Expression(Condition.LIKEALL, "Title", true, true, "Belmevel", "s");
                sortFields.Add(new BelmevelSortField());
            }
        }

        [Fact]
        public void ArmListSortsByTheChamberItIsFilteredBy()
        {
            // Each chamber's Idx is the first character of its title converted to a number, and
            // each chamber gets one workstation with Idx 1.
            foreach (string title in new[] { "Minsk", "Gomel", "Brest" })
            {
                var belmevel = BelmevelManager.Instance.createModel(new Belmevel { Idx = title[0], Title = title });
                ArmManager.Instance.createModel(new Arm { Idx = 1, Belmevel = belmevel, Version = "1.0" });
            }
            // Gomel is filtered out, and the rest come back in ascending title order, so Brest
            // precedes Minsk even though it was created after it.
            Assert.Equal(new[] { "Brest", "Minsk" }, new ArmByBelmevelListAction().getList().Select(a => a.Belmevel.Title));
        }

        [Fact]
        public void UserProfileListSortedByLoginCreatesUsersAndClears()
        {
            var arm = Db.RegisteredArm(1, 2, DateTime.Today.AddYears(1));
            var action = new UserProfileListAction();
            // init prepares the current model; the test expects its role to start with id 2.
            action.init();
            Assert.Equal(2, action.getModel().Role.Id);
            foreach (string login in new[] { "zoya", "anna", "boris" })
            {
                // getNewModel hands out a new user with that default role, and GetUserListByArm
                // below confirms that stored users keep role 2.
                var user = action.getNewModel();
                user.Login = login;
                user.Arm = arm;
                action.setModel(user);
                Assert.Equal(AbstractModelListAction<UserProfile>.CREATE, action.createModel());
            }
            // Users were created in the order zoya, anna, boris, but the list comes back ordered
            // by login.
            Assert.Equal(new[] { "anna", "boris", "zoya" }, action.getList().Select(u => u.Login));
            Assert.Equal(2, UserProfileManager.Instance.GetUserListByArm(arm).First().Role.Id);

            // After Clear, a fresh find returns an empty list.
            action.Clear();
            action.find();
            Assert.Empty(action.getList());
        }

        [Fact]
        public void ArmListPagesAndSorts()
        {
            var belmevel = BelmevelManager.Instance.createModel(new Belmevel { Idx = 1, Title = "Minsk" });
            foreach (int idx in Enumerable.Range(1, 5))
                ArmManager.Instance.createModel(new Arm { Idx = idx, Belmevel = belmevel, Version = "1.0" });
            var action = new ArmListAction();
            // The first sort on a field is ascending; sorting the same field again below reverses
            // it.
            action.sort("Idx");
            action.setRowCount(2);
            // Five rows at two per page give ceil(5 / 2) = 3 pages.
            Assert.Equal(5, action.getAllRowCount());
            Assert.Equal(3, action.getPageAmount());
            Assert.Equal(new[] { 1, 2 }, action.getList().Select(a => a.Idx));
            Assert.False(action.hasPrev());

            // next moves to page 2, which holds rows 3 and 4, and leaves both a previous and a
            // next page.
            action.next();
            Assert.Equal(new[] { 3, 4 }, action.getList().Select(a => a.Idx));
            Assert.Equal(2, action.getPage());
            Assert.True(action.hasPrev() && action.hasNext());
            // Page 3 holds only Idx 5, so there is no next page.
            action.setPage(3);
            Assert.False(action.hasNext());
            Assert.Equal(5, action.getList().Last().Idx);
            // getLast is 5 on the last page, and getFirst is 0 after first(), so first is a
            // zero-based row offset.
            Assert.Equal(5, action.getLast());
            action.prev();
            action.first();
            Assert.Equal(0, action.getFirst());

            // A second sort on Idx reverses the order, so page 1 now holds 5 and 4.
            action.sort("Idx");
            Assert.Equal(new[] { 5, 4 }, action.getList().Select(a => a.Idx));
            // With the second argument true, the test expects sorting Idx to give 1 and 2 on the
            // first page again after the earlier descending sort.
            action.sort("Version", true);
            action.sort("Idx", true);
            Assert.Equal(new[] { 1, 2 }, action.getList().Select(a => a.Idx));

            // After Clear, first() and getList give nothing.
            action.Clear();
            action.first();
            Assert.Empty(action.getList());
        }

        [Fact]
        public void BelmevelListPagesAndClears()
        {
            // Idx is the title's length, which is 5 for all three chambers, so only Title decides
            // the order.
            foreach (string title in new[] { "brest", "Gomel", "Minsk" })
                BelmevelManager.Instance.createModel(new Belmevel { Idx = title.Length, Title = title });
            var action = new BelmevelListAction();
            // Two case-insensitive sorts on Title leave it descending: Minsk, Gomel, brest. A
            // case-sensitive order would put lowercase brest ahead of the capitalised titles.
            action.sortIgnoreCase("Title");
            action.sortIgnoreCase("Title");
            action.setRowCount(2);
            Assert.Equal(new[] { "Minsk", "Gomel" }, action.getList().Select(b => b.Title));
            // The test expects last() to show the final two rows, Gomel and brest, so the last
            // page here repeats Gomel from page 1.
            action.last();
            Assert.Equal(new[] { "Gomel", "brest" }, action.getList().Select(b => b.Title));
            Assert.Equal(2, action.getPageAmount());

            action.Clear();
            action.find();
            Assert.Equal(0, action.getAllRowCount());
        }

        [Fact]
        public void XsdSchemaListFiltersUpdatesAndErases()
        {
            // Content is stored encrypted with AESDecryptor.Encrypt, and the three file names
            // differ so that a filter value can tell them apart.
            foreach (string name in new[] { "icod.xsd", "helloResponse.xsd", "errorMsg.xsd" })
                XsdSchemaManager.Instance.createModel(new XsdSchema { FileName = name, Version = 1, FileContent = AESDecryptor.Encrypt(Encoding.UTF8.GetBytes("<x/>")) });
            var action = new FilteredXsdSchemaListAction();
            action.init();
            Assert.Equal(3, action.getList().Count);

            // Setting ExpValue on the object that getExpression returns is enough to change the
            // filter that find applies.
            action.getExpression("FileName").ExpValue = "hello";
            Assert.Equal("hello", action.getExpressionValue("FileName"));
            action.find();
            var hello = action.getList().Single();
            Assert.Equal("helloResponse.xsd", hello.FileName);
            // defaultFind brings all three rows back even though the "hello" value is still set.
            action.defaultFind();
            Assert.Equal(3, action.getList().Count);
            // An unknown key returns null rather than throwing.
            Assert.Null(action.getExpression("NoSuchFilter"));

            // setModelById makes the row the current model, and changes made through getModel are
            // written by updateModel, which returns UPDATE.
            action.setModelById(hello.Id);
            action.getModel().Version = 7;
            Assert.Equal(AbstractModelListAction<XsdSchema>.UPDATE, action.updateModel());
            Assert.Equal(7, XsdSchemaManager.Instance.GetXsdSchemaByFileName("helloResponse.xsd").Version);

            // eraseModel deletes the current model and returns ERASE, and the list drops to two
            // rows without another find.
            Assert.Equal(AbstractModelListAction<XsdSchema>.ERASE, action.eraseModel());
            Assert.Null(XsdSchemaManager.Instance.GetXsdSchemaByFileName("helloResponse.xsd"));
            Assert.Equal(2, action.getList().Count);
        }
    }
}
