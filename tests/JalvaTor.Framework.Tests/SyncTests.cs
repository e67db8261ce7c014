/*
 * Runs the synchronization manager against DataCenter, a local server fixture shared by the class,
 * which the constructor refills before each test with data for chamber 15, workstation 3: icod,
 * project, restore archive, versions, files and certificate changes. AppSyncManager supplies the
 * application's overrides. It records what each step delivers in public fields, returns a fixed
 * certificate body and exposes protected helpers. Its SyncAfterIcod replays DoSync's later steps,
 * because the tests expect DoSync itself to stop at icod validation. ReferenceUpdater is the type
 * handed back for reference files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using JalvaTor.Framework.events;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using JalvaTor.Framework.util.xml.PojoClasses;
using Xunit;

namespace JalvaTor.Framework.Tests
{
    /// <summary>
    /// The application's reference updater: records what it was given.
    /// </summary>
    public class ReferenceUpdater
    {
        /// <summary>
        /// GetReferenceUpdater returns a Type rather than an instance, so records go to this static
        /// list, which SyncTests clears in its constructor.
        /// </summary>
        public static List<string> Updated = new List<string>();

        public void UpdateReference(Arm arm, InternetSyncEventArgs.ReferenceFileRecieveEventArgs e)
        {
            // Each record reads "Idx:file name:content", for example "3:goods.cod:goods v5" for
            // workstation 3.
            Updated.Add(arm.Idx + ":" + e.FileVersion.name + ":" + new StreamReader(e.Content).ReadToEnd());
        }
    }

    /// <summary>
    /// The application's part of the synchronization: certificate bodies, changes, updaters and its type name.
    /// </summary>
    public class AppSyncManager : AbstractSynchronizationManager
    {
        /// <summary>
        /// Default name used to look up the security certificate.
        /// </summary>
        public const string CertificateName = "jalvator-arm";

        /// <summary>
        /// Body sent by the save step; a test can replace it before syncing.
        /// </summary>
        public string CertBody = "<certificates/>";
        public CertificateChanges Changes;
        public SaveCertificate Saved;
        public List<string> SimProjects = new List<string>();
        public byte[] Restored;
        public string ProgramFile;

        public AppSyncManager(Arm arm, string certificateName = CertificateName)
            : base(arm, certificateName, CertificateType.TTS)
        {
        }

        /// <summary>
        /// Keeps each project's text so that tests can compare it with what the fixture serves.
        /// </summary>
        protected override void OnAfterSimProjectStepExecute(object sender, InternetSyncEventArgs.ContentEventArgs e)
        {
            SimProjects.Add(new StreamReader(e.Content).ReadToEnd());
        }

        /// <summary>
        /// Copies the whole restore stream into bytes so that it can be compared byte for byte.
        /// </summary>
        protected override void OnAfterRestoreStepExecute(object sender, InternetSyncEventArgs.ContentEventArgs e)
        {
            var bytes = new MemoryStream();
            e.Content.CopyTo(bytes);
            Restored = bytes.ToArray();
        }

        protected override void OnAfterProgramFileStepExecute(object sender, InternetSyncEventArgs.ProgramUpdateFileRecieveEventArgs e)
        {
            ProgramFile = e.FileName + ":" + new StreamReader(e.Content).ReadToEnd();
        }

        /// <summary>
        /// These three overrides only keep what the steps pass in, which is what lets tests check
        /// the changes step and the save step.
        /// </summary>
        protected override void MakeCertificateChanges(CertificateChanges changes)
        {
            Changes = changes;
        }

        protected override string GetCertBody(Arm arm)
        {
            return CertBody;
        }

        protected override void MakeSyncPostedCertificate(SaveCertificate saveCertificate)
        {
            Saved = saveCertificate;
        }

        /// <summary>
        /// Every reference file goes to the same updater type, whatever its fileVersion.
        /// </summary>
        protected override Type GetReferenceUpdater(FileVersion fileVersion)
        {
            return typeof(ReferenceUpdater);
        }

        /// <summary>
        /// This string forms the installer name "TestArm_setup…" requested below and written in the
        /// fixture.
        /// </summary>
        protected override string GetArmTypeStr()
        {
            return "TestArm";
        }

        public X509Certificate2 Certificate(string name)
        {
            return GetSecurityCertificate(name);
        }

        public bool CanUpdate(string current, string next)
        {
            return CheckVersion4Update(current, next);
        }

        /// <summary>
        /// DoSync's steps after the icod step, in DoSync's order, for a workstation whose icod is in place.
        /// </summary>
        public void SyncAfterIcod(bool withRestore)
        {
            var x509 = GetSecurityCertificate(_certificateSecurityName);
            var url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo);
            // VersionStepHandler leaves the server's answer in versionResponse, which the schema,
            // reference and program steps read afterwards.
            HelloStepHandler(url, x509);
            VersionStepHandler(url, x509);
            // Only the schemas GetListXsdForUpdate selects are fetched, each from its own URL. In
            // StepsAfterTheIcodStep, certificate.xsd goes from 1 to 2 and the empty empty.xsd is
            // reported through ErrorXsd.
            foreach (var xsd in GetListXsdForUpdate(versionResponse.GetXsdVersion()))
                XsdFileStepHandler(new UrlConstructor(_currentArm.ArmIcod.IcodInfo, xsd.url), x509, xsd);
            // Goes back to the base URL after the per-schema URLs, for the changes, save and
            // restore steps.
            url = new UrlConstructor(_currentArm.ArmIcod.IcodInfo);
            ChangesStepHandler(url, x509);
            SaveStepHandler(url, x509);
            foreach (var reference in versionResponse.GetReferencesVersion())
                ReferenceFileStepHandler(new UrlConstructor(_currentArm.ArmIcod.IcodInfo, reference.url), x509, reference);
            var program = versionResponse.GetArmFileVersion();
            // The program is downloaded only when CheckVersion4Update approves: "1.3" to "1.4"
            // passes, "1.4" to "1.4" does not.
            if (CheckVersion4Update(_currentArm.Version, program.version))
            {
                // URL without its trailing slash, then "/TestArm_setup", then "_x64" in a 64-bit
                // process, then "_" and the version with dots turned into underscores, then
                // ".exe"; version 1.4 in a 64-bit process gives ".../TestArm_setup_x64_1_4.exe".
                string file = program.url.TrimEnd('/') + "/TestArm_setup" + (IntPtr.Size == 8 ? "_x64" : "") + "_" + program.version.Replace('.', '_') + ".exe";
                ProgramFileStepHandler(new UrlConstructor(_currentArm.ArmIcod.IcodInfo, file), x509, program);
            }
            // Restore runs last and only on request.
            if (withRestore) RestoreStepHandler(url, x509);
        }
    }

    public class SyncTests : IClassFixture<DataCenter>
    {
        /// <summary>
        /// A certificate whose subject starts with its common name: "CN=jalvator-cn-first, O=JalvaTor".
        /// </summary>
        private const string CnFirstCertificate =
            "-----BEGIN CERTIFICATE-----\n" +
            "MIICPDCCAaWgAwIBAgIUSdRWU8aSZHVVFFp+7PxFcU2Nh40wDQYJKoZIhvcNAQEL\n" +
            "BQAwLzERMA8GA1UECgwISmFsdmFUb3IxGjAYBgNVBAMMEWphbHZhdG9yLWNuLWZp\n" +
            "cnN0MCAXDTI2MTIxMTEwNTIzMVoYDzIxMjYxMTE3MTA1MjMxWjAvMREwDwYDVQQK\n" +
            "DAhKYWx2YVRvcjEaMBgGA1UEAwwRamFsdmF0b3ItY24tZmlyc3QwgZ8wDQYJKoZI\n" +
            "hvcNAQEBBQADgY0AMIGJAoGBALTGdQ2DsWxxl0rBY+d3kEaA4gb9NyFyQZvrX6XI\n" +
            "K6N//Jod1YUC8a1XbQ52BmNS4x+4C1JYXW493Xfu6CktGBhiO/p+vTwAAnjifiVN\n" +
            "s9NTRXm1nw5YIo73Sjqb+XKFw3fjPo8n6hfwe/5jbYtenTsS/SwOQd9HsZ1i8eSl\n" +
            "IkbfAgMBAAGjUzBRMB0GA1UdDgQWBBR1kJyWS/SZKeDFMOlJYwG6Fecs1jAfBgNV\n" +
            "HSMEGDAWgBR1kJyWS/SZKeDFMOlJYwG6Fecs1jAPBgNVHRMBAf8EBTADAQH/MA0G\n" +
            "CSqGSIb3DQEBCwUAA4GBAJ3KqWmGDTpoXFYHZ5XKBMWvaPczwbOon4uJp4xEoSAZ\n" +
            "fy1EEVEoHUhRvC6CIF6eTzCanu8OeZUyJq1SH5pNIrMX2oIKIPfciGPcKmy/bbVR\n" +
            "n/NCLCssUACidVGI1v3Y7z6OgIoIkcMEQ+kSKZ4kOvq4DMgchuUlK/uVo3RHFGhP\n" +
            "-----END CERTIFICATE-----\n";

        /// <summary>
        /// One server fixture for all tests in the class; only its files are rewritten between
        /// tests.
        /// </summary>
        private readonly DataCenter center;

        public SyncTests(DataCenter center)
        {
            this.center = center;
            // Resets the database first, then rewrites the fixture files; the icod points its
            // server address at the fixture's port.
            Db.Reset();
            center.Write("arms/15_3/i.cod", Db.Icod(15, 3, DateTime.Today.AddYears(1), "127.0.0.1:" + center.Port));
            center.Write("arms/15_3/project.xml", "<project name=\"p1\"/>");
            center.Write("arms/15_3/restore.zip", new byte[] { 80, 75, 5, 6 });
            // The fixture's current versions: certificate.xsd 2, empty.xsd 1, goods.cod 5, program
            // 1.4.
            center.Write("versions.json", "{\"certificate.xsd\": \"2\", \"empty.xsd\": \"1\", \"goods.cod\": \"5\", \"program\": \"1.4\", \"restorator\": \"1.3\"}");
            center.Write("files/certificate.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"/>");
            // An empty schema, which the sync must report instead of storing.
            center.Write("files/empty.xsd", "");
            center.Write("files/goods.cod", "goods v5");
            center.Write("files/TestArm_setup" + (IntPtr.Size == 8 ? "_x64" : "") + "_1_4.exe", "installer");
            // Listed out of order. With a stored LastChangeId of 10, the test expects only changes
            // 11 and 12, in that order.
            center.Write("changes.json", "[{\"id\": 10, \"date\": \"01.12.2026 09:00\", \"newBlankNo\": 1, \"newStatus\": 7}," +
                                         "{\"id\": 12, \"date\": \"02.12.2026 10:00\", \"newBlankNo\": 2, \"newStatus\": 8}," +
                                         "{\"id\": 11, \"date\": \"02.12.2026 09:30\", \"newBlankNo\": 3, \"newStatus\": 9}]");
            ReferenceUpdater.Updated.Clear();
        }

        /// <summary>
        /// A port of 0 means the fixture's port; any other value lets a test point the workstation
        /// somewhere else.
        /// </summary>
        private Arm Workstation(int port = 0)
        {
            return Db.RegisteredArm(15, 3, DateTime.Today.AddYears(1), "127.0.0.1:" + (port == 0 ? center.Port : port));
        }

        [Fact]
        public void SimProjectComesThroughHello()
        {
            var sync = new AppSyncManager(Workstation());
            HelloResponse hello = null;
            sync.HelloResponse += (s, e) => hello = e.Response;
            // The project arrives through OnAfterSimProjectStepExecute, while the hello event
            // exposes the fixture's cdb port and sim path.
            sync.GetSimProjectFromCdb(new Dictionary<string, string> { { "tppn", "15" }, { "plcn", "3" } });
            Assert.Equal(center.Port, hello.cdbCfg.Single().port);
            Assert.Equal("/sim/project", hello.simCfg.Single().path);
            Assert.Equal(new[] { "<project name=\"p1\"/>" }, sync.SimProjects);
        }

        [Fact]
        public void MissingCertificateOrServerDown()
        {
            // A certificate name with no match fails before any request, with the "##" placeholder
            // key.
            var noCertificate = new AppSyncManager(Workstation(), "no-such-certificate");
            Assert.Equal("error_sync_##_securitycertificatenotfound",
                Assert.Throws<AppSyncException>(() => noCertificate.GetSimProjectFromCdb(new Dictionary<string, string>())).Message);

            // Puts the certificate in the current user's personal store only for this lookup. The
            // finally block removes it even when the assertion fails, leaving the store as it was.
            var certificate = new X509Certificate2(Encoding.ASCII.GetBytes(CnFirstCertificate));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            try
            {
                // Looking up "jalvator-cn-first" finds the certificate whose subject starts with
                // that common name.
                Assert.Equal(certificate.Thumbprint, noCertificate.Certificate("jalvator-cn-first").Thumbprint);
            }
            finally
            {
                store.Remove(certificate);
                store.Close();
            }

            // Resets before each new workstation because Workstation always registers chamber 15,
            // arm 3. The test expects the request to the FreePort port to fail with
            // connectionerror.
            Db.Reset();
            var down = new AppSyncManager(Workstation(DataCenter.FreePort()));
            Assert.Equal("error_sync_##_connectionerror",
                Assert.Throws<AppSyncConnectionException>(() => down.GetSimProjectFromCdb(new Dictionary<string, string>())).Message);

            Db.Reset();
            // With the server's i.cod deleted, DoRestore also ends in a connection error, not a
            // validation error.
            File.Delete(Path.Combine(center.Data, "arms", "15_3", "i.cod"));
            Assert.Equal("error_sync_##_connectionerror",
                Assert.Throws<AppSyncConnectionException>(() => new AppSyncManager(Workstation()).DoRestore("sync.zip")).Message);
        }

        [Fact]
        public void DoSyncAndDoRestoreStopAtTheLicenceCheck()
        {
            var sync = new AppSyncManager(Workstation());
            bool hello = false;
            sync.HelloResponse += (s, e) => hello = true;
            // DoSync gets through hello, because the event fires, then throws ERR_VALIDATE_ICOD
            // before the changes or save steps, so nothing is recorded.
            Assert.Equal(AppExceptionConstants.ERR_VALIDATE_ICOD, Assert.Throws<AppException>(() => sync.DoSync()).Message);
            Assert.True(hello);
            Assert.Null(sync.Changes);
            Assert.Null(sync.Saved);

            // DoRestore stops at the same check before anything is restored.
            Assert.Equal(AppExceptionConstants.ERR_VALIDATE_ICOD, Assert.Throws<AppException>(() => sync.DoRestore("sync.zip")).Message);
            Assert.Null(sync.Restored);
        }

        [Fact]
        public void StepsAfterTheIcodStep()
        {
            var arm = Workstation();
            XsdSchemaManager.Instance.createModel(new XsdSchema { FileName = "certificate.xsd", Version = 1, FileContent = AESDecryptor.Encrypt(new byte[] { 60, 120, 47, 62 }) });
            // LastChangeId 10 means only the changes after it are expected.
            ArmSyncInfoManager.Instance.createModel(new ArmSyncInfo { Arm = arm, LastChangeId = 10, SyncDate = DateTime.Now });
            // Reloads the arm so that it carries the sync info just stored, then loads its
            // settings before syncing.
            arm = ArmManager.Instance.findModelById(arm.Id);
            ArmManager.Instance.LoadArmSettings(arm);
            // Two certificates: one with an id and a date, one without a date. The save step
            // answers with "saved" for the first and "date is missing" for the second.
            var sync = new AppSyncManager(arm) { CertBody = "<certificates><certificate id=\"B" + center.Port + "\" date=\"01.12.2026\"/><certificate id=\"B0\"/></certificates>" };
            var xsdErrors = new List<string>();
            sync.ErrorXsd += (s, msg) => xsdErrors.Add(msg);

            sync.SyncAfterIcod(true);

            // certificate.xsd is replaced by the server's content and version 2. The empty schema
            // is not stored, and one ErrorXsd message names it.
            Assert.Equal("<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"/>", XsdSchemaManager.Instance.GetXsdSchemaByFileName("certificate.xsd").DecryptedContent);
            Assert.Equal(2, XsdSchemaManager.Instance.GetXsdSchemaByFileName("certificate.xsd").Version);
            Assert.Null(XsdSchemaManager.Instance.GetXsdSchemaByFileName("empty.xsd"));
            Assert.Equal(new[] { "Xsd-файл empty.xsd пуст" }, xsdErrors);
            Assert.Equal(new[] { 11, 12 }, sync.Changes.certificateList.Select(c => c.id));
            Assert.Equal(1u, sync.Saved.status);
            Assert.Equal("saved", sync.Saved.errorList[0].statusText);
            Assert.Equal("date is missing", sync.Saved.errorList[1].errorMaps.Single().errorMsg);
            // The save step left a file named after the first certificate's id in the fixture's
            // saved folder.
            Assert.True(File.Exists(Path.Combine(center.Data, "saved", "B" + center.Port + ".xml")));
            // The single reference, goods.cod at version 5, reached ReferenceUpdater for
            // workstation 3.
            Assert.Equal(new[] { "3:goods.cod:goods v5" }, ReferenceUpdater.Updated);
            Assert.EndsWith("_1_4.exe:installer", sync.ProgramFile);
            Assert.Equal(new byte[] { 80, 75, 5, 6 }, sync.Restored);
        }

        [Fact]
        public void VersionErrorDocumentFromTheServer()
        {
            // Stores errorMsg.xsd before expecting the server's error document to be read into
            // error.ErrorMsg.
            Db.StoreSchema("errorMsg.xsd", Db.ErrorMsgXsd);
            // Workstation 4 has no data in the fixture, which holds only 15_3, and the test
            // expects its version request to come back as an error document.
            var arm = Db.RegisteredArm(15, 4, DateTime.Today.AddYears(1), "127.0.0.1:" + center.Port);
            var sync = new AppSyncManager(arm);
            var error = Assert.Throws<AppSyncException>(() => sync.SyncAfterIcod(false));
            Assert.Equal("info_versionresponse_error", error.Message);
            Assert.Equal("Unknown workstation", error.ErrorMsg.statusText);
        }

        [Fact]
        public void CheckVersion4UpdateRules()
        {
            var sync = new AppSyncManager(Workstation());
            // "1.9" to "2.0" passes, while a lower or equal version does not.
            Assert.True(sync.CanUpdate("1.9", "2.0"));
            Assert.False(sync.CanUpdate("2.0", "1.9"));
            Assert.True(sync.CanUpdate("1.3", "1.4"));
            Assert.False(sync.CanUpdate("1.4", "1.4"));
            // A current version "1" with no minor part raises wrongcurrentversion, and a
            // non-numeric part in the new version raises wrongupdateversion.
            Assert.Equal("error_sync_##_checkversion_wrongcurrentversion", Assert.Throws<AppSyncException>(() => sync.CanUpdate("1", "1.4")).Message);
            Assert.Equal("error_sync_##_checkversion_wrongupdateversion", Assert.Throws<AppSyncException>(() => sync.CanUpdate("1.4", "x.1")).Message);
            Assert.Equal("error_sync_##_checkversion_wrongupdateversion", Assert.Throws<AppSyncException>(() => sync.CanUpdate("1.4", "1.y")).Message);
        }

        [Fact]
        public void SaveNewArmSyncInfoStoresLastChange()
        {
            var arm = Workstation();
            var sync = new AppSyncManager(arm);
            // Stores 25, the id of the last change in the list, which is also the largest here.
            sync.SaveNewArmSyncInfo(new CertificateChanges { certificateList = new List<CertificateChange> { new CertificateChange { id = 21 }, new CertificateChange { id = 25 } } });
            Assert.Equal(25, ArmSyncInfoManager.Instance.GetLastArmSyncInfo(arm).LastChangeId);
            // SaveNewArmSyncInfo also refreshes the current arm in GlobalContextService, with its
            // sync info and icod info loaded.
            Arm current = GlobalContextService.GetCurrentArm();
            Assert.Equal(25, current.ArmSyncInfos.Single().LastChangeId);
            Assert.Equal(3, current.ArmIcod.IcodInfo.armNr);

            // With null changes, a second record repeats the previous LastChangeId, 25.
            new AppSyncManager(current).SaveNewArmSyncInfo(null);
            Assert.Equal(new[] { 25, 25 }, ArmManager.Instance.findModelById(arm.Id).ArmSyncInfos.Select(i => i.LastChangeId));
        }

        [Fact]
        public void DoModifyArmStopsAtTheLicenceCheck()
        {
            var arm = Workstation();
            var sync = new AppSyncManager(arm);
            // A package path inside a missing folder fails before any unzipping.
            Assert.Equal("error_sync_##_offline_downloadfilepathnotfound",
                Assert.Throws<AppSyncException>(() => sync.DoModifyArm("/nonexistent-folder/modify.pkg")).Message);

            // A package encrypted with the arm's key holding an entry named "../escaped.txt". The
            // test expects unzipping to fail and no file to appear beside the temp folder. The
            // folder and package names use new Guids so that runs do not collide.
            byte[] zip = Db.Zip("../escaped.txt", "x");
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N"))).FullName;
            string package = Path.Combine(folder, "modify-" + Guid.NewGuid().ToString("N") + ".pkg");
            File.WriteAllBytes(package, Db.EncryptForArm(zip, arm.ArmIcod.IcodInfo.armKey));
            Assert.Equal("error_sync_##_cantunzipupdatefile", Assert.Throws<AppSyncException>(() => sync.DoModifyArm(package)).Message);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "escaped.txt")));

            // A well-formed package with a new icod, version.xml and changes.xml still ends at
            // ERR_VALIDATE_ICOD.
            zip = Db.Zip("i.cod", Db.Icod(15, 3, DateTime.Today.AddYears(2), "127.0.0.1:" + center.Port),
                "version.xml", "<versionResponse><versions/><lastdate>2026-12-01</lastdate></versionResponse>", "changes.xml", "<changesResponse/>");
            File.WriteAllBytes(package, Db.EncryptForArm(zip, arm.ArmIcod.IcodInfo.armKey));
            Assert.Equal(AppExceptionConstants.ERR_VALIDATE_ICOD, Assert.Throws<AppException>(() => sync.DoModifyArm(package)).Message);
        }
    }
}
