/*
 * Sets up the shared database and global context once, and returns them to a known state before
 * each test. It also builds the data the tests feed the library: icod messages encrypted as
 * stored, registered workstations with their chamber and icod, stored schemas, temporary files,
 * data encrypted with a workstation key and zip archives. Parallel runs are turned off for the
 * whole assembly because every test uses this one database and the static state in
 * GlobalContextService.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalvaTor.Framework.Tests
{
    /// <summary>
    /// The application's part of the XML parser: it registers its AbstractXmlParser subclass.
    /// </summary>
    public class AppXmlParser : AbstractXmlParser
    {
        /// <summary>
        /// Sets the parser's static Instance to this subclass; Db.Reset calls it once, at first
        /// setup.
        /// </summary>
        public static void Register()
        {
            Instance = new AppXmlParser();
        }
    }

    /// <summary>
    /// Starts the library as an application does, and puts the database in a known state.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Schema of a dataPacket error reply: an unsigned status followed by its status-text.
        /// </summary>
        public const string ErrorMsgXsd = @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""dataPacket""><xs:complexType><xs:sequence>
    <xs:element name=""status"" type=""xs:unsignedInt""/><xs:element name=""status-text"" type=""xs:string""/>
  </xs:sequence></xs:complexType></xs:element></xs:schema>";

        /// <summary>
        /// Schema of a response whose error element holds text and an unsigned code attribute.
        /// </summary>
        public const string ErrorMsgSimXsd = @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""response""><xs:complexType><xs:sequence>
    <xs:element name=""error""><xs:complexType><xs:simpleContent><xs:extension base=""xs:string"">
      <xs:attribute name=""code"" type=""xs:unsignedInt""/></xs:extension></xs:simpleContent></xs:complexType></xs:element>
  </xs:sequence></xs:complexType></xs:element></xs:schema>";

        /// <summary>
        /// Guards the one-time setup, so the session factory is built only on the first Reset.
        /// </summary>
        private static bool started;

        public static void Reset()
        {
            if (!started)
            {
                NHibernateSessionManager.Instance.InitSessionFactory(null);
                GlobalContextService.SetNHibernateSessionManager(NHibernateSessionManager.Instance);
                AppXmlParser.Register();
                started = true;
            }
            // Rows that refer to an arm are deleted first, then arms, then the chambers that arms
            // refer to, so no row is left pointing at a deleted one.
            Sql("DELETE FROM user_profile; DELETE FROM arm_icod; DELETE FROM arm_sync_info; DELETE FROM arm_file_version; " +
                "DELETE FROM arm; DELETE FROM belmevel; DELETE FROM xsd_schema;");
            // The role rows are loaded again on each reset, from a path relative to the working
            // directory.
            Sql(File.ReadAllText("Data/roles.sql"));
            // Clears the current arm and user that RegisteredArm or a test may have set.
            GlobalContextService.SetCurrentArm(null);
            GlobalContextService.SetCurrentUser(null);
        }

        /// <summary>
        /// Runs the statements in a transaction of their own, commits and closes the session, so
        /// the next GetSession starts afresh.
        /// </summary>
        public static void Sql(string sql)
        {
            var manager = NHibernateSessionManager.Instance;
            manager.BeginTransaction();
            manager.GetSession().CreateSQLQuery(sql).ExecuteUpdate();
            manager.CommitTransaction();
            manager.CloseSession();
        }

        /// <summary>
        /// For chamber 12 and arm 34 the key is key-12-34, which LoadArmSettings later exposes as
        /// armKey. dateEnd is written as dd.MM.yyyy, the form that DateUtil.GetDateFromString
        /// reads.
        /// </summary>
        public static string IcodXml(int belmevelNr, int armNr, DateTime dateEnd, string url = "127.0.0.1:8443")
        {
            return "<icod><url>" + url + "</url><belmevelKey>key-" + belmevelNr + "-" + armNr + "</belmevelKey>" +
                   "<NumLocale>" + armNr + "</NumLocale><dateEnd>" + dateEnd.ToString("dd.MM.yyyy") + "</dateEnd>" +
                   "<belmevelName>Chamber " + belmevelNr + "</belmevelName><belmevelNumber>" + belmevelNr + "</belmevelNumber></icod>";
        }

        /// <summary>
        /// The icod as the data center sends it: IcodXml encrypted with the storage key.
        /// </summary>
        public static byte[] Icod(int belmevelNr, int armNr, DateTime dateEnd, string url = "127.0.0.1:8443")
        {
            return AESDecryptor.Encrypt(Encoding.UTF8.GetBytes(IcodXml(belmevelNr, armNr, dateEnd, url)));
        }

        /// <summary>
        /// A workstation as a successful registration leaves it: chamber, workstation and its stored icod.
        /// </summary>
        public static Arm RegisteredArm(int belmevelNr, int armNr, DateTime dateEnd, string url = "127.0.0.1:8443")
        {
            // The chamber is saved before the arm that refers to it, and the arm before its icod.
            // LoadArmSettings then fills IcodInfo, and the arm becomes the current one.
            var belmevel = BelmevelManager.Instance.createModel(new Belmevel { Idx = belmevelNr, Title = "Chamber " + belmevelNr, BelmevelNr = belmevelNr.ToString() });
            var arm = ArmManager.Instance.createModel(new Arm { Idx = armNr, Belmevel = belmevel, Version = "1.0", ArmFullVersion = "1.0.0" });
            byte[] icod = Icod(belmevelNr, armNr, dateEnd, url);
            arm.ArmIcod = ArmIcodManager.Instance.createModel(new ArmIcod { Icod = icod, Arm = arm });
            ArmManager.Instance.LoadArmSettings(arm);
            GlobalContextService.SetCurrentArm(arm);
            return arm;
        }

        public static string TempFile(byte[] content)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, content);
            return path;
        }

        public static void StoreSchema(string fileName, string xsd)
        {
            // Encrypted with the storage key, so XsdSchema.DecryptedContent can read it back.
            XsdSchemaManager.Instance.createModel(new XsdSchema { FileName = fileName, Version = 1, FileContent = AESDecryptor.Encrypt(Encoding.UTF8.GetBytes(xsd)) });
        }

        /// <summary>
        /// Encrypts as the data center does for a workstation: IV, then AES-CBC with the SHA-256 of the workstation's key.
        /// </summary>
        public static byte[] EncryptForArm(byte[] data, string armKey)
        {
            // Uses the layout that AESDecryptor.DecryptToBytes reads: the IV that Aes.Create
            // generated, then the ciphertext, with the key hashed the way CreateAes hashes it.
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(armKey));
                var output = new MemoryStream();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    crypto.Write(data, 0, data.Length);
                // The CryptoStream is disposed first so that the final padded block is written;
                // ToArray still works on the closed MemoryStream.
                return output.ToArray();
            }
        }

        /// <summary>
        /// A zip of the given entries: name, content (text or bytes), name, content, ...
        /// </summary>
        public static byte[] Zip(params object[] entries)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipFile())
            {
                // Entries come in name and content pairs; content that is not a byte array is
                // taken as a string and stored as UTF-8.
                for (int i = 0; i < entries.Length; i += 2)
                    zip.AddEntry((string)entries[i], entries[i + 1] as byte[] ?? Encoding.UTF8.GetBytes((string)entries[i + 1]));
                zip.Save(stream);
            }
            return stream.ToArray();
        }
    }
}
