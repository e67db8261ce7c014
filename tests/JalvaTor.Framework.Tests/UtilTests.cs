/*
 * Unit tests for the framework's utility layer, each asserting exact outputs for fixed inputs
 * through the public API. ExpressionTests turns a Condition and a value into either an NHibernate
 * criterion string or a native SQL fragment. PagingTests covers sort-order toggling, scroller
 * paging arithmetic, pager block layout and property lookup in a list view. ConversionTests covers
 * key-value string parsing, sets of enum names, dictionary and XML serialization, and list
 * cloning. The last two classes cover certificate enumeration helpers, day and month windows, and
 * AES encryption round trips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using JalvaTor.Framework.util.extensions;
using JalvaTor.Framework.util.xml;
using JalvaTor.Framework.util.xml.PojoClasses;
using Xunit;

namespace JalvaTor.Framework.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// Builds an Expression on the fixed field "Title" and returns its FieldCriterion as text,
        /// or null when no criterion is produced. ignoreCase and length are passed through so tests
        /// can compare like with ilike and check that values are cut to a field length.
        /// </summary>
        private static string Criterion(Condition condition, object value, bool ignoreCase = true, int length = 0)
        {
            var criterion = new Expression(condition, "Title", true, ignoreCase, null, value, length).FieldCriterion;
            return criterion == null ? null : criterion.ToString();
        }

        [Fact]
        public void EqTranslatesMaskAndCutsToFieldLength()
        {
            // Trace: " A*b? " loses its surrounding spaces, * becomes % and ? becomes _, giving
            // "A%b_". With length 3, "abc*ef" is cut to "abc" before any mask is applied. An empty
            // string and null give no criterion at all, not an equality with an empty value.
            Assert.Equal("Title = A%b_", Criterion(Condition.EQ, " A*b? "));
            Assert.Equal("Title = abc", Criterion(Condition.EQ, "abc*ef", true, 3));
            Assert.Equal("Title = 5", Criterion(Condition.EQ, 5));
            Assert.Null(Criterion(Condition.EQ, ""));
            Assert.Null(Criterion(Condition.EQ, null));
        }

        [Fact]
        public void MasksAndLikesPlaceWildcardsByFieldLength()
        {
            // The MASK conditions translate * and ? the same way EQ does. ALL, LEFT and RIGHT put
            // % on both sides, only on the left, or only on the right. ignoreCase false yields
            // like and true yields ilike, and a non-string value such as 12m is written as its
            // text.
            Assert.Equal("Title like %ab%", Criterion(Condition.EQMASKALL, "ab", false));
            Assert.Equal("Title ilike %ab", Criterion(Condition.EQMASKLEFT, "ab"));
            Assert.Equal("Title ilike ab%", Criterion(Condition.EQMASKRIGHT, "ab"));
            Assert.Equal("Title ilike a_", Criterion(Condition.EQMASK, "a?"));
            Assert.Equal("Title ilike %12%", Criterion(Condition.LIKEALL, 12m));
            // With a field length of 3, "%ab%" would be 4 characters, so LIKEALL keeps only the
            // trailing % and gives "ab%". "abc" already fills the field and gets no wildcard, so
            // wildcards appear only where the length leaves room.
            Assert.Equal("Title ilike ab%", Criterion(Condition.LIKEALL, "ab", true, 3));
            Assert.Equal("Title ilike abc", Criterion(Condition.LIKEALL, "abc", true, 3));
            Assert.Equal("Title ilike %ab", Criterion(Condition.LIKELEFT, "ab"));
            Assert.Equal("Title ilike ab%", Criterion(Condition.LIKERIGHT, "ab"));
            // NOTLIKEALL produces the LIKEALL criterion wrapped in not (...).
            Assert.Equal("not (Title ilike %ab%)", Criterion(Condition.NOTLIKEALL, "ab"));
        }

        [Fact]
        public void InNullChecksAndDates()
        {
            // IN joins the values with ", ". An empty list gives null rather than an empty "in ()"
            // clause. ISNULL and ISNOTNULL need no value.
            Assert.Equal("Title in (1, 2)", Criterion(Condition.IN, new List<int> { 1, 2 }));
            Assert.Null(Criterion(Condition.IN, new List<int>()));
            Assert.Equal("Title is null", Criterion(Condition.ISNULL, null));
            Assert.Equal("Title is not null", Criterion(Condition.ISNOTNULL, null));
            // DATEFROM moves a 13:00 value back to midnight of the same day, and DATETO moves it
            // to DateUtil.EndOfDay, so together they cover the whole day. EQDATE yields a range
            // whose text starts with a ">=" bound.
            var day = new DateTime(2026, 3, 5, 13, 0, 0);
            var from = (NHibernate.Criterion.SimpleExpression)new Expression(Condition.DATEFROM, "Date", true, true, null, day).FieldCriterion;
            Assert.Equal(new DateTime(2026, 3, 5), from.Value);
            var to = (NHibernate.Criterion.SimpleExpression)new Expression(Condition.DATETO, "Date", true, true, null, day).FieldCriterion;
            Assert.Equal(DateUtil.EndOfDay(day), to.Value);
            Assert.StartsWith("(Date >= ", new Expression(Condition.EQDATE, "Date", true, true, null, day).FieldCriterion.ToString());
        }

        [Fact]
        public void IgnoredOrDisabledExpressionGivesNoCriterion()
        {
            // IGNORE yields no criterion whatever the value, and Enable false suppresses one as
            // well. FieldCriterion is read again after Enable and ExpValue change, and it reflects
            // the current state rather than the constructor arguments.
            Assert.Null(Criterion(Condition.IGNORE, "x"));
            var expression = new Expression(Condition.EQ, "Title", true, true, null, "x") { Enable = false };
            Assert.Null(expression.FieldCriterion);
            expression.Enable = true;
            expression.ExpValue = "y";
            Assert.Equal("Title = y", expression.FieldCriterion.ToString());
        }

        [Fact]
        public void NativeCriterionNamesAliasAndParameter()
        {
            // produceCriterionForNative prefixes the column with the alias and binds a parameter
            // named after the field. ignoreCase wraps the column in lower(), IN uses the IN
            // keyword, and DATEFROM names its parameter DateFrom. Without a value, EQ and LT give
            // null, while the null checks still give fixed SQL; ISNOTNULLOREMPTY also excludes
            // empty strings.
            Assert.Equal("lower(t.Title) = :Title", Expression.produceCriterionForNative(new Expression(Condition.EQ, "Title", true, true, null, "x"), "t"));
            Assert.Equal("t.Title like :Title", Expression.produceCriterionForNative(new Expression(Condition.LIKERIGHT, "Title", true, false, null, "x"), "t"));
            Assert.Equal("t.Title IN :Title", Expression.produceCriterionForNative(new Expression(Condition.IN, "Title", true, true, null, new object[] { 1 }), "t"));
            Assert.Equal("t.Date >= :DateFrom", Expression.produceCriterionForNative(new Expression(Condition.DATEFROM, "Date", true, true, null, DateTime.Now), "t"));
            Assert.Equal("(t.Title IS NOT NULL AND t.Title <> '')", Expression.produceCriterionForNative(new Expression(Condition.ISNOTNULLOREMPTY, "Title"), "t"));
            Assert.Null(Expression.produceCriterionForNative(new Expression(Condition.EQ, "Title"), "t"));
            Assert.Null(Expression.produceCriterionForNative(new Expression(Condition.LT, "Title"), "t"));
            Assert.Equal("t.Title IS NULL", Expression.produceCriterionForNative(new Expression(Condition.ISNULL, "Title"), "t"));
            Assert.Equal("t.Title IS NOT NULL", Expression.produceCriterionForNative(new Expression(Condition.ISNOTNULL, "Title"), "t"));
        }
    }

    public class PagingTests
    {
        [Fact]
        public void SortFieldOrderReverses()
        {
            // A new SortField starts ascending. reverse returns the new order and flips
            // HibernateOrder and isDesc with it. Constructing a second SortField afterwards must
            // leave the first one's Code untouched.
            var field = new SortField("Login");
            Assert.Equal("Login asc", field.HibernateOrder.ToString());
            Assert.Equal(SortField.Order.desc, field.reverse());
            Assert.Equal("Login desc", field.HibernateOrder.ToString());
            Assert.True(field.isDesc());
            new SortField("Title");
            Assert.Equal("Login", field.Code);
        }

        [Fact]
        public void ScrollerPagesThroughRows()
        {
            // With a page size of 10 and 25 rows, pages start at 0, 10 and 20. After two next
            // calls StartPos is 20 and there is no next page.
            var scroller = new Scroller<string>(10) { AllRowCount = 25 };
            Assert.False(scroller.hasPrev());
            scroller.next();
            scroller.next();
            Assert.Equal(20, scroller.StartPos);
            Assert.False(scroller.hasNext());
            scroller.prev();
            Assert.True(scroller.hasNext() && scroller.hasPrev());
            scroller.first();
            Assert.Equal(0, scroller.StartPos);
            // The StartPos setter clamps a negative value to 0. last jumps to the final page, and
            // a further next there still leaves hasPrev true.
            scroller.StartPos = -5;
            Assert.Equal(0, scroller.StartPos);
            scroller.last();
            Assert.False(scroller.hasNext());
            scroller.next();
            Assert.True(scroller.hasPrev());
        }

        [Fact]
        public void PagerStrategySeparatorsAtStartMiddleEnd()
        {
            // With 3 pages and these sizes, every page fits in the middle block, so there is no
            // separator and the middle size is 3. The other three cases use 20 pages with the
            // current page at the start, the middle and the end.
            var all = new PagerStrategy(2, 3, 1, 1, 5);
            Assert.False(all.hasLeftSeparator() || all.hasRightSeparator());
            Assert.Equal(3, all.getMiddleSize());

            // At page 1 the left block is empty and there is no previous page, so only the right
            // separator shows.
            var start = new PagerStrategy(1, 20, 2, 2, 5);
            Assert.False(start.hasLeftSeparator());
            Assert.True(start.hasRightSeparator());
            Assert.Equal(0, start.getLeftSize());
            Assert.False(start.hasPrevious());

            // At page 10 the middle block starts at 7, so page 10 sits at zero-based position 3
            // (7, 8, 9, 10), and the right block begins at page 18.
            var middle = new PagerStrategy(10, 20, 2, 2, 5);
            Assert.True(middle.hasLeftSeparator() && middle.hasRightSeparator());
            Assert.Equal(3, middle.getCurrentPositionInMiddle());
            Assert.Equal(7, middle.getFirstNumberPageInMiddle());
            Assert.Equal(18, middle.getFirstNumberPageInRight());

            // At the last page the right block is empty and there is no next page, so only the
            // left separator shows.
            var end = new PagerStrategy(20, 20, 2, 2, 5);
            Assert.True(end.hasLeftSeparator());
            Assert.False(end.hasRightSeparator() || end.hasNext());
            Assert.Equal(0, end.getRightSize());
            Assert.Equal(5, end.getCurrentPositionInMiddle());
        }

        [Fact]
        public void DataListViewFindsByProperty()
        {
            // Find(start, property, value) scans from the start index and returns the index of the
            // first row whose property equals the value. It returns -1 when no row matches, and
            // also when the type has no such property, instead of throwing.
            var view = new DataListView<Belmevel>(new List<Belmevel>
            {
                new Belmevel { Idx = 1, Title = "A" }, new Belmevel { Idx = 2, Title = "B" }, new Belmevel { Idx = 3, Title = "A" }
            });
            Assert.Equal(0, view.Find(0, "Title", "A"));
            Assert.Equal(2, view.Find(1, "Title", "A"));
            Assert.Equal(-1, view.Find(0, "Title", "C"));
            Assert.Equal(-1, view.Find(0, "NoSuchProperty", "A"));
        }
    }

    public class ConversionTests
    {
        [Fact]
        public void MultiStringParsesAndSetsValues()
        {
            // Entries are split on the separator and trimmed. A key with nothing after "=" reads
            // as "", and for a repeated key the last entry wins.
            var multi = new MultiString("a=1; b=; c=3", ";");
            Assert.Equal("1", multi.GetStringValueByKey("a"));
            Assert.Equal("", multi.GetStringValueByKey("b"));
            // GetStringValues(null) joins the entries without spaces, while "; " restores the
            // original spacing. SetStringValueByKey returns the whole rebuilt string, and a blank
            // key throws ArgumentException.
            Assert.Equal("a=1;b=;c=3", multi.GetStringValues(null));
            Assert.Equal("a=1; b=; c=3", multi.GetStringValues("; "));
            Assert.Equal("a=1; b=; c=7", multi.SetStringValueByKey("c", "7"));
            Assert.Throws<ArgumentException>(() => multi.SetStringValueByKey(" ", "1"));
            Assert.Equal("a=1; b=; c=", multi.SetStringValueByKey("c", ""));
            Assert.Equal("2", new MultiString("a=1; a=2", ";").GetStringValueByKey("a"));

            // An empty source with a null separator gives "" both for the full string and for any
            // key lookup.
            var empty = new MultiString("", null);
            Assert.Equal("", empty.GetStringValues(null));
            Assert.Equal("", empty.GetStringValueByKey("a"));
        }

        [Fact]
        public void MultiStringSimpleKeepsEnumNames()
        {
            // The set is built from the enum's values and holds names. SetString replaces the
            // whole set with the listed names, and GetValues returns the matching enum members.
            var permissions = new MultiStringSimple(Enum.GetValues(typeof(FunctionalPermission)), ",");
            permissions.SetString("certificate_view,frm_search");
            Assert.Equal("certificate_view,frm_search", permissions.GetString());
            Assert.Equal(new Enum[] { FunctionalPermission.certificate_view, FunctionalPermission.frm_search }, permissions.GetValues());
            permissions.SetValue("admin_users");
            permissions.EraseValue("frm_search");
            Assert.True(permissions.Get("admin_users"));
            Assert.False(permissions.Get("frm_search"));
            // Setting "fill_goods_list" leaves Get("goods_list") false, so names match whole and
            // not by substring. SetString(null) makes GetString return null.
            permissions.SetString("fill_goods_list");
            Assert.False(permissions.Get("goods_list"));
            permissions.SetString(null);
            Assert.Null(permissions.GetString());
        }

        [Fact]
        public void DictionarySerializerRoundTrip()
        {
            // Position must be reset to 0 before reading, or deserialization would start at the
            // end of the written data. Values come back as strings, so the int 1 returns as "1".
            var stream = new MemoryStream();
            DictionarySerializer.Serialize(new Dictionary<string, object> { { "a", 1 }, { "b", "two" } }, stream);
            stream.Position = 0;
            var back = DictionarySerializer.Deserialize(stream);
            Assert.Equal("1", back["a"]);
            Assert.Equal("two", back["b"]);
        }

        [Fact]
        public void XmlUtilityRoundTrip()
        {
            // Obj2XmlStr writes statusText under the element name status-text. XmlStr2Obj returns
            // null for null input but a non-null object for an empty string.
            var error = new ErrorMsg { status = 3, statusText = "bad" };
            string xml = XmlUtility.Obj2XmlStr(error);
            Assert.Contains("<status-text>bad</status-text>", xml);
            var back = XmlUtility.XmlStr2Obj<ErrorMsg>(xml);
            Assert.Equal(3u, back.status);
            Assert.Null(XmlUtility.XmlStr2Obj<ErrorMsg>(null));
            Assert.NotNull(XmlUtility.XmlStr2Obj<ErrorMsg>(""));
        }

        /// <summary>
        /// Clone returns a new instance with the same Name, which lets the test tell a per-item
        /// copy from copied references.
        /// </summary>
        private class Item : ICloneable
        {
            public string Name;
            public object Clone() { return new Item { Name = Name }; }
        }

        [Fact]
        public void CloneCopiesEachItem()
        {
            IList<Item> list = new List<Item> { new Item { Name = "a" } };
            // The Clone extension on IList gives a list whose item is a different instance holding
            // the same Name.
            var copy = list.Clone();
            Assert.NotSame(list[0], copy[0]);
            Assert.Equal("a", copy[0].Name);
        }
    }

    public class EnumerationTests
    {
        [Fact]
        public void CertificateStatusByTypeDescriptionColourValue()
        {
            // Preissued is among the statuses for GZCT1 but not for FormA, while Issued is
            // available to FormA. Descriptions are resource keys, reachable either from the enum
            // member or from the raw int value.
            Assert.Contains(CertificateStatus.Preissued, ExtentionCertificateStatus.GetValuesByCertificateType(CertificateType.GZCT1));
            Assert.DoesNotContain(CertificateStatus.Preissued, ExtentionCertificateStatus.GetValuesByCertificateType(CertificateType.FormA));
            Assert.Contains(CertificateStatus.Issued, ExtentionCertificateStatus.GetValuesByCertificateType(CertificateType.FormA));
            Assert.Equal("lable_certificate_status_issued", CertificateStatus.Issued.GetDescription());
            Assert.Equal("lable_certificate_status_corrupt", ExtentionCertificateStatus.GetDescription(8));
            // Colors are compared with ToArgb because Color equality also compares names, and a
            // FromArgb color never equals a named one. Unknown maps to Color.White, and an
            // unmapped value such as 99 maps to Unknown.
            Assert.Equal(Color.FromArgb(0xff, 0x00, 0xff).ToArgb(), CertificateStatus.Canceled.GetColor().ToArgb());
            Assert.Equal(Color.White, CertificateStatus.Unknown.GetColor());
            Assert.Equal(CertificateStatus.Unknown, ExtentionCertificateStatus.GetStatusByValue(99));
        }

        [Fact]
        public void SyncTypeNames()
        {
            // GetType4Sync gives the short code used in synchronization. Unknown has no code and
            // returns null.
            Assert.Equal("TTS", ExtentionCertificateType.GetType4Sync(CertificateType.TTSRF));
            Assert.Equal("FA", ExtentionCertificateType.GetType4Sync(CertificateType.FormA));
            Assert.Null(ExtentionCertificateType.GetType4Sync(CertificateType.Unknown));
        }

        [Fact]
        public void CertificateStatLabels()
        {
            // GetArmLabel puts "АРМ " before Arm, and goods are joined with ", " with duplicates
            // kept. Column labels and country names come from the second element of each StatList
            // row.
            var stat = new CertificateStat
            {
                Arm = "7",
                LstGoods = new List<string> { "tea", "salt", "tea" },
                LstExporters = new List<string> { "X" },
                StatList = new List<object[]> { new object[] { 5, "Poland" }, new object[] { 2, "Latvia" } }
            };
            Assert.Equal("АРМ 7", stat.GetArmLabel);
            Assert.Equal("tea, salt, tea", stat.GetGoodsString);
            Assert.Equal("X", stat.GetExportersString);
            Assert.Equal(new[] { "Poland", "Latvia" }, stat.GetColumnsLabel);
            Assert.Equal("Latvia", stat.GetCountries[1].Name);
        }
    }

    public class DateAndCryptoTests
    {
        [Fact]
        public void DateUtilDaysAndMonthWindow()
        {
            // GetDateFromString expects day.month.year separated by dots, and the ISO form throws
            // FormatException. EndOfDay is one tick before the next midnight.
            var date = DateUtil.GetDateFromString("05.03.2026");
            Assert.Equal(new DateTime(2026, 3, 5), date);
            Assert.Equal(date, DateUtil.BeginOfDay(date.AddHours(15)));
            Assert.Equal(date.AddDays(1).AddTicks(-1), DateUtil.EndOfDay(date));
            // Date1GTDate2WithinMonth is true only when the first date is later but within a
            // month. In these cases, 20 days later passes, while two months later and one day
            // earlier both fail.
            Assert.True(DateUtil.Date1GTDate2WithinMonth(date.AddDays(20), date));
            Assert.False(DateUtil.Date1GTDate2WithinMonth(date.AddMonths(2), date));
            Assert.False(DateUtil.Date1GTDate2WithinMonth(date.AddDays(-1), date));
            Assert.Throws<FormatException>(() => DateUtil.GetDateFromString("2026-03-05"));
        }

        [Fact]
        public void AesRoundTripAndWrongKey()
        {
            // Encrypt returns a prefix of at least 16 bytes, so comparing from offset 16 checks
            // that the bytes after it differ from the plaintext. Decrypt returns text, and
            // DecryptToBytes takes the key explicitly.
            byte[] data = Encoding.UTF8.GetBytes("<schema>текст</schema>");
            byte[] encrypted = AESDecryptor.Encrypt(data);
            Assert.NotEqual(data, encrypted.Skip(16).ToArray());
            Assert.Equal("<schema>текст</schema>", AESDecryptor.Decrypt(encrypted));
            Assert.Equal(data, AESDecryptor.DecryptToBytes(encrypted, "JalvaTor.Framework.storage"));
            // With a wrong key, AES decryption either throws CryptographicException or returns
            // different bytes, and the test accepts both outcomes.
            byte[] wrong = null;
            try { wrong = AESDecryptor.DecryptToBytes(encrypted, "other key"); }
            catch (CryptographicException) { }
            Assert.True(wrong == null || !wrong.SequenceEqual(data));
        }
    }
}
