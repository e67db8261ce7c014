/*
 * Tests for the XmlParser singleton: loading XML from strings, streams, files and zip archives,
 * validating it against stored schemas, and parsing each server response into plain objects.
 * Failures surface as AppParseException whose Message is a resource key, sometimes followed by the
 * schema name. Documents are built inline or through the Db helper, which also stores schemas and
 * writes temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.xml;
using Xunit;

namespace JalvaTor.Framework.Tests
{
    public class XmlParserTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so Db.Reset runs before every one. The
        /// PreParse and ParseError tests depend on no schema being stored when they start.
        /// </summary>
        public XmlParserTests()
        {
            Db.Reset();
        }

        [Fact]
        public void BrokenDocumentsGiveReadingError()
        {
            // A malformed string, a one-byte stream holding only "<", and an absent file all
            // produce the same error_readingXml key. The result of LoadXmlFile can be passed
            // straight to LoadXml.
            var parser = XmlParser.Instance;
            Assert.Equal("ok", parser.LoadXml("<a>ok</a>").DocumentElement.InnerText);
            Assert.Equal("error_readingXml", Assert.Throws<AppParseException>(() => parser.LoadXml("<a>")).Message);
            Assert.Equal("error_readingXml", Assert.Throws<AppParseException>(() => parser.LoadXml(new MemoryStream(new byte[] { 60 }))).Message);
            Assert.Equal("error_readingXml", Assert.Throws<AppParseException>(() => parser.LoadXmlFile("/nonexistent.xml")).Message);
            string file = Db.TempFile(Encoding.UTF8.GetBytes("<b/>"));
            Assert.Equal("b", parser.LoadXml(parser.LoadXmlFile(file)).DocumentElement.Name);
        }

        [Fact]
        public void PreParseValidatesAgainstStoredSchema()
        {
            var parser = XmlParser.Instance;
            // Before the schema is stored, PreParse accepts even an invalid packet. Once it is
            // stored, a valid packet passes and an invalid one throws with the schema name in the
            // key and the XmlSchemaValidationException as its inner exception.
            Assert.NotNull(parser.PreParse("<dataPacket><bad/></dataPacket>", "errorMsg.xsd"));
            Db.StoreSchema("errorMsg.xsd", Db.ErrorMsgXsd);
            Assert.NotNull(parser.PreParse("<dataPacket><status>1</status><status-text>x</status-text></dataPacket>", "errorMsg.xsd"));
            var invalid = Assert.Throws<AppParseException>(() => parser.PreParse("<dataPacket><bad/></dataPacket>", "errorMsg.xsd"));
            Assert.Equal("error_schema_validate_errorMsg.xsd", invalid.Message);
            Assert.IsType<System.Xml.Schema.XmlSchemaValidationException>(invalid.InnerException);
        }

        [Fact]
        public void ParsesHelloWithDefaults()
        {
            // The first cdb has no protocol or order, so they default to https and 1, and its port
            // text becomes 8443. The second has an empty port and a non-numeric order, and both
            // become null instead of causing a failure. A document without the expected structure
            // throws.
            var hello = XmlParser.Instance.ParseHello(
                "<helloResponse><exchangeProtocol version=\"2.1\"/><messages><message>m1</message><message>m2</message></messages>" +
                "<cdb host=\"cdb.local\" port=\"8443\" path=\"/sync/\"/><cdb protocol=\"http\" host=\"h2\" port=\"\" path=\"/\" order=\"x\"/>" +
                "<sim host=\"sim.local\" port=\"9443\" path=\"/sim/\" order=\"2\"/></helloResponse>", "helloResponse.xsd");
            Assert.Equal("2.1", hello.protoVersion);
            Assert.Equal(new[] { "m1", "m2" }, hello.msgList);
            Assert.Equal("https", hello.cdbCfg[0].proto);
            Assert.Equal(8443, hello.cdbCfg[0].port);
            Assert.Equal(1, hello.cdbCfg[0].order);
            Assert.Equal("http", hello.cdbCfg[1].proto);
            Assert.Null(hello.cdbCfg[1].port);
            Assert.Null(hello.cdbCfg[1].order);
            Assert.Equal(2, hello.simCfg.Single().order);
            Assert.Throws<AppParseException>(() => XmlParser.Instance.ParseHello("<h><cdb host=\"x\"/></h>", "helloResponse.xsd"));
        }

        [Fact]
        public void ParsesVersionList()
        {
            // In this input, GetXsdVersion returns the .xsd entry, GetReferencesVersion the .cod
            // entry, and the program and restorator entries serve the ARM file and its updater.
            // lastdate is read as year-month-day, and text that does not parse leaves certLastDate
            // null.
            var version = XmlParser.Instance.ParseVersion(
                "<versionResponse><versions><version name=\"icod.xsd\" version=\"3\" url=\"/files/icod.xsd\"/>" +
                "<version name=\"goods.cod\" version=\"5\" url=\"/files/goods.cod\"/><version name=\"program\" version=\"1.4\" url=\"/files/\"/>" +
                "<version name=\"restorator\" version=\"1.3\" url=\"/files/\"/></versions><lastdate>2026-11-30</lastdate></versionResponse>", "versionResponse.xsd");
            Assert.Equal(new DateTime(2026, 11, 30), version.certLastDate);
            Assert.Equal("icod.xsd", version.GetXsdVersion().Single().name);
            Assert.Equal("5", version.GetReferencesVersion().Single().version);
            Assert.Equal("1.4", version.GetArmFileVersion().version);
            Assert.Equal("1.3", version.GetUpdateArmFileVersion().version);
            Assert.Equal("/files/goods.cod", version.GetFileVersion("goods.cod").url);
            Assert.Null(version.GetFileVersion("none"));
            Assert.Null(XmlParser.Instance.ParseVersion("<versionResponse><lastdate>soon</lastdate></versionResponse>", "versionResponse.xsd").certLastDate);
        }

        [Fact]
        public void ParsesChanges()
        {
            // The clean date is day.month.year, and certificate-change dates add hours and
            // minutes. A response with no certificate-change elements gives a null list, not an
            // empty one.
            var changes = XmlParser.Instance.ParseChanges(
                "<changesResponse><clean date=\"01.12.2026\" store=\"1\"/>" +
                "<certificate-change id=\"11\" date=\"02.12.2026 10:30\" oldBlankNo=\"100\" oldReferenceNo=\"R1\" oldStatus=\"7\" newBlankNo=\"101\" newReferenceNo=\"R2\" newStatus=\"9\"/>" +
                "<certificate-change id=\"12\" date=\"03.12.2026 11:00\" oldBlankNo=\"0\" oldStatus=\"0\" newBlankNo=\"0\" newStatus=\"8\"/></changesResponse>", "changesResponse.xsd");
            Assert.Equal(new DateTime(2026, 12, 1), changes.date);
            Assert.Equal(1u, changes.store);
            Assert.Equal(new[] { 11, 12 }, changes.certificateList.Select(c => c.id));
            Assert.Equal(new DateTime(2026, 12, 2, 10, 30, 0), changes.certificateList[0].date);
            Assert.Equal("R2", changes.certificateList[0].newReferenceNo);
            Assert.Null(XmlParser.Instance.ParseChanges("<changesResponse/>", "changesResponse.xsd").certificateList);
            // A clean date that does not parse throws error_parsing_cleantag instead of being left
            // null.
            Assert.Equal("error_parsing_cleantag", Assert.Throws<AppParseException>(() =>
                XmlParser.Instance.ParseChanges("<r><clean date=\"2026\"/></r>", "changesResponse.xsd")).Message);
        }

        [Fact]
        public void ParsesSaveCertificateErrors()
        {
            // errorList holds one entry per certificate, saved ones included, so the count is 2.
            // For A2, each error becomes a tab-indented line ending in ";", an error with a
            // property gets " поле " and the property name before its text, and the block ends
            // with a blank line.
            var saved = XmlParser.Instance.ParseSaveCertificate(
                "<dataPacket><status>1</status><status-text>Partly saved</status-text><certificates>" +
                "<certificate id=\"A1\" status=\"0\" status-text=\"saved\"/>" +
                "<certificate id=\"A2\" status=\"2\" status-text=\"rejected\"><error code=\"5\" property=\"date\">bad date</error><error code=\"6\">no goods</error></certificate>" +
                "</certificates></dataPacket>", "saveCertificate.xsd");
            Assert.Equal(1u, saved.status);
            Assert.Equal(2, saved.errorList.Count);
            var rejected = saved.errorList[1];
            Assert.Equal(new[] { "bad date", "no goods" }, rejected.errorMaps.Select(e => e.errorMsg));
            Assert.Equal(5u, rejected.errorMaps[0].code);
            Assert.Equal("Номер бланка: A2 - rejected.\n\t поле date bad date;\n\tno goods;\n\n", saved.GetErrorStringByBlankNo("A2"));
            // An unknown blank number gives an empty string. GetErrorString is statusText plus ".
            // " followed by each certificate's block, or just statusText plus "." when there are
            // none.
            Assert.Equal(string.Empty, saved.GetErrorStringByBlankNo("A9"));
            Assert.StartsWith("Partly saved. Номер бланка: A1 - saved.", saved.GetErrorString);
            Assert.Equal("Saved.", new util.xml.PojoClasses.SaveCertificate { statusText = "Saved" }.GetErrorString);
        }

        [Fact]
        public void ParsesErrorsOnlyWithSchema()
        {
            // Unlike PreParse, ParseError and ParseErrorSim refuse to run without their schema and
            // throw error_loading_xsd_ followed by the schema name.
            var parser = XmlParser.Instance;
            string error = "<dataPacket><status>4</status><status-text>Unknown workstation</status-text></dataPacket>";
            Assert.Equal("error_loading_xsd_errorMsg.xsd", Assert.Throws<AppParseException>(() => parser.ParseError(error, "errorMsg.xsd")).Message);
            Assert.Equal("error_loading_xsd_errorMsgSim.xsd", Assert.Throws<AppParseException>(() => parser.ParseErrorSim(error, "errorMsgSim.xsd")).Message);
            Db.StoreSchema("errorMsg.xsd", Db.ErrorMsgXsd);
            Db.StoreSchema("errorMsgSim.xsd", Db.ErrorMsgSimXsd);

            var message = parser.ParseError(error, "errorMsg.xsd");
            Assert.Equal(4u, message.status);
            Assert.Equal("Unknown workstation", message.statusText);
            // Once the schema is stored, a document with a different root returns null instead of
            // throwing. The sim message text is trimmed.
            Assert.Null(parser.ParseError("<versionResponse/>", "errorMsg.xsd"));

            var sim = parser.ParseErrorSim("<response><error code=\"3\"> no project </error></response>", "errorMsgSim.xsd");
            Assert.Equal(3u, sim.code);
            Assert.Equal("no project", sim.msg);
            Assert.Null(parser.ParseErrorSim("<project/>", "errorMsgSim.xsd"));
        }

        [Fact]
        public void LoadsSyncXmlFromZipAndEncryptedZip()
        {
            // LoadXmlFromZipFile reads the sync.xml entry. An archive without that entry gives
            // error_unzip_file, and a missing file gives error_reading_zipFile.
            var parser = XmlParser.Instance;
            byte[] zip = Db.Zip("sync.xml", "<sync>1</sync>");
            Assert.Equal("1", parser.LoadXmlFromZipFile(Db.TempFile(zip)).DocumentElement.InnerText);
            Assert.Equal("error_unzip_file", Assert.Throws<AppParseException>(() => parser.LoadXmlFromZipFile(Db.TempFile(Db.Zip("other.xml", "<a/>")))).Message);
            Assert.Equal("error_reading_zipFile", Assert.Throws<AppParseException>(() => parser.LoadXmlFromZipFile("/nonexistent.zip")).Message);

            // The encrypted variant decrypts with the given key before unzipping, and a wrong key
            // surfaces as AppParseException.
            string encrypted = Db.TempFile(Db.EncryptForArm(zip, "key-1-2"));
            Assert.Equal("1", parser.LoadXmlFromDecrypteZipFile(encrypted, "key-1-2").DocumentElement.InnerText);
            Assert.Throws<AppParseException>(() => parser.LoadXmlFromDecrypteZipFile(encrypted, "other key"));
        }

        [Fact]
        public void ParsesIcodThroughRegisteredParser()
        {
            // The server address and port are split from a single host:port value, and the number
            // appears both as an int and as a string. ParseIcod also accepts the
            // AESDecryptor.Encrypt output of the same document.
            var parser = XmlParser.Instance;
            string icod = Db.IcodXml(15, 3, new DateTime(2027, 1, 31));
            var info = parser.ParseIcod(icod, "icod.xsd");
            Assert.Equal("127.0.0.1", info.serverAddr);
            Assert.Equal(8443, info.serverPort);
            Assert.Equal("key-15-3", info.armKey);
            Assert.Equal(3, info.armNr);
            Assert.Equal(15, info.belmevelNr);
            Assert.Equal("15", info.belmevelNrStr);
            Assert.Equal(new DateTime(2027, 1, 31), info.keyExpiration);
            Assert.Equal("Chamber 15", info.belmevelName);
            Assert.Equal("TTS", info.sertType);
            Assert.Equal(3, parser.ParseIcod(AESDecryptor.Encrypt(Encoding.UTF8.GetBytes(icod)), "icod.xsd").armNr);

            // Each case breaks one field and expects its own key: no port in the address, an empty
            // key, a non-numeric locale number, an empty expiry date, an empty name, and a missing
            // number element.
            var cases = new Dictionary<string, string>
            {
                { "error_parse_icod_url", icod.Replace("127.0.0.1:8443", "127.0.0.1") },
                { "error_parse_icod_armkey", icod.Replace("key-15-3", "") },
                { "error_parse_icod_numlocale", icod.Replace("<NumLocale>3", "<NumLocale>three") },
                { "error_parse_icod_kend", icod.Replace("31.01.2027", "") },
                { "error_parse_icod_tppname", icod.Replace(">Chamber 15<", "><") },
                { "error_parse_icod_tppn", icod.Replace("<belmevelNumber>15</belmevelNumber>", "") },
            };
            foreach (var pair in cases)
                Assert.Equal(pair.Key, Assert.Throws<AppParseException>(() => parser.ParseIcod(pair.Value, "icod.xsd")).Message);
        }

        [Fact]
        public void PrepareStatReportAddsColumnPerRow()
        {
            // The template's TableObject tblStatTable has two rows. PrepareStatReport adds one
            // TableColumn per StatList entry, named Column1 and Column2, and cell i of row j takes
            // element j of entry i, so the first row holds country names and the second holds
            // counts.
            string template = Db.TempFile(Encoding.UTF8.GetBytes(
                "<Report><TableObject Name=\"tblStatTable\"><TableRow Name=\"Row0\"/><TableRow Name=\"Row1\"/></TableObject></Report>"));
            var stat = new CertificateStat { StatList = new List<object[]> { new object[] { "Poland", 5 }, new object[] { "Latvia", 2 } } };
            var report = XDocument.Load(XmlParser.Instance.PrepareStatReport(stat, template));
            var table = report.Root.Element("TableObject");
            Assert.Equal(new[] { "Column1", "Column2" }, table.Elements("TableColumn").Select(c => (string)c.Attribute("Name")));
            Assert.Equal(new[] { "Poland", "Latvia" }, table.Elements("TableRow").First().Elements("TableCell").Select(c => (string)c.Attribute("Text")));
            Assert.Equal(new[] { "5", "2" }, table.Elements("TableRow").Last().Elements("TableCell").Select(c => (string)c.Attribute("Text")));
        }
    }
}
