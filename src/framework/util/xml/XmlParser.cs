/*
 * Turns XML from strings, streams, plain zip files and AES-encrypted zip files into XmlDocument
 * objects, then maps those documents onto PojoClasses response models. A Parse method usually
 * calls PreParse first, which loads the text and validates it against an XSD looked up by file
 * name. A Get method then walks the document with descendant XPath queries or XmlSerializer to
 * fill the model. Load and mapping failures are wrapped in AppParseException under a message key.
 * PrepareStatReport separately edits a report layout file, adding one table column per statistic.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ionic.Zip;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;

#endregion

namespace JalvaTor.Framework.util.xml
{
    public class XmlParser : IXmlParsable
    {
        /// <summary>
        /// Caches the object built by Nested. The static constructor there creates exactly one
        /// parser, so every read of Instance yields that same object even if two threads pass the
        /// null check together.
        /// </summary>
        private static XmlParser _instance =null;

        public static XmlParser Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Nested.XmlParser;
                }

                return _instance;
            }
        }

        /// <summary>
        /// Opens the path with a StreamReader and hands back the reader's underlying stream, which
        /// stays open for the caller to read and close. Any failure to open the path, such as a
        /// missing file or a bad path, becomes AppParseException "error_readingXml".
        /// </summary>
        public Stream LoadXmlFile(String uri)
        {
            StreamReader streamReader;
            try
            {
                streamReader = new StreamReader(uri);
                
            }
            catch (Exception ex)
            {
                throw new AppParseException("error_readingXml", ex);
            }
            return streamReader.BaseStream;
        }

        public XmlDocument LoadXml(Stream stream)
        {
            XmlDocument xmlDoc;
            try
            {
                xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external resources such as DTDs
                // referenced by the document.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(stream);
            }
            catch (Exception ex)
            {
                throw new AppParseException("error_readingXml", ex);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Same as the stream overload but parses text directly. It either returns a loaded
        /// document or throws AppParseException; it never returns null.
        /// </summary>
        public XmlDocument LoadXml(string content)
        {
            XmlDocument xmlDoc;
            try
            {
                xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(content);
            }
            catch (Exception ex)
            {
                throw new AppParseException("error_readingXml", ex);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Reads the whole file into memory, decrypts it with armKey, treats the plaintext as a zip
        /// archive and parses its "sync.xml" entry. Each stage has its own message key:
        /// error_reading_decryptedFile for reading, error_decrypted_file for decryption and
        /// error_unzip_file for extraction.
        /// </summary>
        public XmlDocument LoadXmlFromDecrypteZipFile(string filePath,string armKey)
        {
            byte[] fileContent;
            FileStream fileStream = null;
            try
            {
                fileStream =new FileStream(filePath,FileMode.Open,FileAccess.Read);
                // The buffer is sized to the file length and filled by one Read call.
                fileContent = new byte[fileStream.Length];
                fileStream.Read(fileContent, 0, fileContent.Length);
            }
            catch (Exception ex)
            {
                if (fileStream != null) fileStream.Close();
                throw new AppParseException("error_reading_decryptedFile", ex);
            }
            byte[] decryptedContent;
            try
            {
                try
                {
                    decryptedContent = AESDecryptor.DecryptToBytes(fileContent, armKey);
                }
                catch (Exception ex)
                {
                    throw new AppParseException("error_decrypted_file", ex);
                }
            }
            finally
            {
                // The file is closed here whether decryption succeeds or throws.
                fileStream.Close();
            }
            MemoryStream decryptedStream = new MemoryStream();
            MemoryStream outputStream = new MemoryStream();
            try
            {
                decryptedStream.Write(decryptedContent,0,decryptedContent.Length);
                // Write leaves the position at the end, so it is rewound for ZipFile.Read to see
                // the archive from its first byte.
                decryptedStream.Position = 0;
                using (ZipFile zip = ZipFile.Read(decryptedStream)) 
                {
                    // Only the entry named "sync.xml" is used. An archive without it fails inside
                    // this try and surfaces as error_unzip_file.
                    ZipEntry e = zip["sync.xml"];
                    e.Extract(outputStream);
                }
                decryptedStream.Close();
                // Rewound so LoadXml parses the extracted XML from its start.
                outputStream.Position = 0;
            }
            catch (Exception ex)
            {
                throw new AppParseException("error_unzip_file", ex);
            }
            return LoadXml(outputStream);
        }

        /// <summary>
        /// Same flow as the encrypted variant without the decryption step. The finally closes the
        /// file whether or not the read succeeded.
        /// </summary>
        public XmlDocument LoadXmlFromZipFile(string filePath)
        {
            byte[] fileContent;
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                fileContent = new byte[fileStream.Length];
                fileStream.Read(fileContent, 0, fileContent.Length);
            }
            catch (Exception ex)
            {
                throw new AppParseException("error_reading_zipFile", ex);
            }
            finally
            {
                if (fileStream != null) fileStream.Close();
            }
            MemoryStream tempStream = new MemoryStream();
            MemoryStream outputStream = new MemoryStream();
            try
            {
                tempStream.Write(fileContent, 0, fileContent.Length);
                tempStream.Position = 0;
                using (ZipFile zip = ZipFile.Read(tempStream)) 
                {
                    ZipEntry e = zip["sync.xml"];
                    e.Extract(outputStream);
                }
                tempStream.Close();
                outputStream.Position = 0;
            }
            catch (Exception ex)
            {
                throw new AppParseException("error_unzip_file", ex);
            }
            return LoadXml(outputStream);
        }

        /// <summary>
        /// Loads the content and validates it only when a schema record exists for the given file
        /// name. When no record is found, the document is returned unvalidated. A failed validation
        /// throws "error_schema_validate_" plus the schema name, carrying the validator's
        /// ValidationError.
        /// </summary>
        public XmlDocument PreParse(String content, String schema)
        {
            XmlDocument xmlDoc = LoadXml(content);
            if (xmlDoc == null) throw new AppParseException("error_readingXml_"+schema);

            IXsdSchemaManager xsdSchemaManager = new XsdSchemaManager();

            XsdSchema xsdSchema = xsdSchemaManager.GetXsdSchemaByFileName(schema);
            if (xsdSchema != null)
            {
                String decryptedContent = xsdSchema.DecryptedContent;
                // Parsing the decrypted schema text here makes malformed schema content fail as
                // AppParseException before validation runs.
                XmlDocument xsdDoc = LoadXml(decryptedContent);
                XmlSchemaValidator schemaValidator = new XmlSchemaValidator();
                // The validator gets the document, an empty second argument and the schema text.
                // It reports success as a bool and keeps the failure detail on ValidationError.
                bool isValid = schemaValidator.ValidXmlDoc(xmlDoc, "", decryptedContent);

                if (!isValid) throw new AppParseException("error_schema_validate_" + schema,schemaValidator.ValidationError);
            }
            return xmlDoc;
        }

        public PojoClasses.HelloResponse ParseHello(String content, String schema)
        {
            XmlDocument xmlDoc = PreParse(content, schema);
            PojoClasses.HelloResponse helloResponse = GetHelloResponse(xmlDoc);
            return helloResponse;
        }


        /// <summary>
        /// Returns null for a null document or a document without a root. Otherwise it fills the
        /// version, the message list and the cdb and sim endpoint lists, each searched anywhere
        /// below the root.
        /// </summary>
        public PojoClasses.HelloResponse GetHelloResponse(XmlDocument doc)
        {
            if (doc == null) return null;
            PojoClasses.HelloResponse helloResponse = new PojoClasses.HelloResponse();

            XmlElement root = doc.DocumentElement;
            if (root == null) return null;

            helloResponse.protoVersion = GetProtoVersion(root);
            helloResponse.msgList = GetMessages(root);
            helloResponse.cdbCfg = GetCdbProtoCfgInfo(root);
            helloResponse.simCfg = GetSimProtoCfgInfo(root);

            return helloResponse;
        }


        public string GetProtoVersion(XmlElement root)
        {
            // Only the first exchangeProtocol element in document order counts, and its version
            // attribute is read. When no such element exists, the result is null.
            XmlNodeList exchangeMessageTags = root.SelectNodes("descendant::exchangeProtocol");
            if (exchangeMessageTags != null && exchangeMessageTags.Count > 0)
            {
                return exchangeMessageTags[0].Attributes.GetNamedItem("version").InnerText;
            }
            return null;
        }

        /// <summary>
        /// Collects the text of every message element in document order. The list is empty, not
        /// null, when none exist.
        /// </summary>
        public IList<string> GetMessages(XmlElement root)
        {
            IList<string> messages = new List<string>();
            XmlNodeList messageTags = root.SelectNodes("descendant::message");
            foreach (XmlElement messageTag in messageTags)
            {
                messages.Add(messageTag.InnerText);
            }
            return messages;
        }

        /// <summary>
        /// cdb and sim elements share one mapping through GetProtoCfgInfo. The lists keep document
        /// order.
        /// </summary>
        public IList<PojoClasses.ProtoCfgInfo> GetCdbProtoCfgInfo(XmlElement root)
        {
            IList<PojoClasses.ProtoCfgInfo> retList = new List<PojoClasses.ProtoCfgInfo>();
            XmlNodeList nodeTags = root.SelectNodes("descendant::cdb");
            foreach (XmlElement node in nodeTags)
            {
                retList.Add(GetProtoCfgInfo(node));
            }
            return retList;
        }

        public IList<PojoClasses.ProtoCfgInfo> GetSimProtoCfgInfo(XmlElement root)
        {
            IList<PojoClasses.ProtoCfgInfo> retList = new List<PojoClasses.ProtoCfgInfo>();
            XmlNodeList nodeTags = root.SelectNodes("descendant::sim");
            foreach (XmlElement node in nodeTags)
            {
                retList.Add(GetProtoCfgInfo(node));
            }
            return retList;
        }

        /// <summary>
        /// protocol is optional and keeps the model's default value when it is absent or empty.
        /// host, port and path must be present, or the failed lookup is rethrown as
        /// AppParseException. For example, port="8080" gives 8080, while port="" or port="x" gives
        /// null. A missing order gives 1, order="" gives 1 and order="abc" gives null.
        /// </summary>
        public PojoClasses.ProtoCfgInfo GetProtoCfgInfo(XmlElement element)
        {
            PojoClasses.ProtoCfgInfo cfgInfo = new PojoClasses.ProtoCfgInfo();
            try
            {
                cfgInfo.proto = element.Attributes.GetNamedItem("protocol") !=null 
                                && !String.IsNullOrEmpty(element.Attributes.GetNamedItem("protocol").InnerText)?
                                element.Attributes.GetNamedItem("protocol").InnerText:cfgInfo.proto;
                cfgInfo.host = element.Attributes.GetNamedItem("host").InnerText;
                String port = element.Attributes.GetNamedItem("port").InnerText;
                try
                {
                    if (port != null && !port.Trim().Equals("")) cfgInfo.port = Int32.Parse(port);
                    else cfgInfo.port = null;
                }
                catch
                {
                    cfgInfo.port = null;
                }
                cfgInfo.path = element.Attributes.GetNamedItem("path").InnerText;
                XmlAttribute orderAttribute = (XmlAttribute) element.Attributes.GetNamedItem("order");
                if (orderAttribute != null)
                {
                    try
                    {
                        // The port variable is reused to hold the order text.
                        port = orderAttribute.InnerText;
                        if (port != null && !port.Trim().Equals("")) cfgInfo.order = Int32.Parse(port);
                        else cfgInfo.order = 1;
                    }
                    catch
                    {
                        cfgInfo.order = null;
                    }
                }
                else cfgInfo.order = 1;
            }
            catch (Exception ex)
            {
                // Any failure while reading attributes is wrapped without a message key.
                throw new AppParseException(ex);
            }
            return cfgInfo;
        }

        public PojoClasses.Version ParseVersion(String content, String schema)
        {
            XmlDocument xmlDoc = PreParse(content, schema);
            PojoClasses.Version version = GetVersion(xmlDoc);
            return version;
        }

        /// <summary>
        /// Returns null for a null document or a missing root. Otherwise it fills the file version
        /// list and the certificate last date from anywhere below the root.
        /// </summary>
        public PojoClasses.Version GetVersion(XmlDocument doc)
        {
            if (doc == null) return null;
            PojoClasses.Version version = new PojoClasses.Version();
            XmlElement root = doc.DocumentElement;
            if (root == null) return null;
            version.fileVersionList = GetFileVersions(root);
            version.certLastDate = GetLastDate(root);
            return version;
        }

        public IList<PojoClasses.FileVersion> GetFileVersions(XmlElement root)
        {
            IList<PojoClasses.FileVersion> fileVersions = new List<PojoClasses.FileVersion>();
            // Matches only version elements that are direct children of some versions element.
            // version elements placed elsewhere are ignored.
            XmlNodeList fileTags = root.SelectNodes("descendant::versions/version");
            foreach (XmlElement fileTag in fileTags)
            {
                fileVersions.Add(GetFileVersion(fileTag));
            }
            return fileVersions;
        }

        /// <summary>
        /// The name, version and url attributes are all required. A missing one ends up as
        /// AppParseException.
        /// </summary>
        public PojoClasses.FileVersion GetFileVersion(XmlElement element)
        {
            PojoClasses.FileVersion fileVersion = new PojoClasses.FileVersion();
            try
            {
                fileVersion.name = element.Attributes.GetNamedItem("name").InnerText;
                fileVersion.version = element.Attributes.GetNamedItem("version").InnerText;
                fileVersion.url = element.Attributes.GetNamedItem("url").InnerText;
            }
            catch (Exception ex)
            {
                throw new AppParseException(ex);
            }
            return fileVersion;
        }


        /// <summary>
        /// Reads the first lastdate element. Empty, whitespace-only or unparsable text gives null
        /// instead of throwing. Text that does parse uses DateTime.Parse with the current culture's
        /// rules.
        /// </summary>
        public DateTime? GetLastDate(XmlElement root)
        {
            XmlNodeList exchangeMessageTags = root.SelectNodes("descendant::lastdate");
            if (exchangeMessageTags != null && exchangeMessageTags.Count > 0)
            {
                String d = exchangeMessageTags[0].InnerText;
                if (d != null && !d.Trim().Equals(""))
                {
                    try
                    {
                        return DateTime.Parse(d);
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Decrypts the raw bytes with the key-less Decrypt overload, then follows the same path as
        /// string input.
        /// </summary>
        public PojoClasses.IcodInfo ParseIcod(byte[] icod,String schema)
        {
            String decryptedContent = AESDecryptor.Decrypt(icod);
            return ParseIcod(decryptedContent,schema);
        }

        public PojoClasses.IcodInfo ParseIcod(String content,String schema)
        {
            XmlDocument xmlDoc = PreParse(content, schema);
            // Mapping the validated document is left to the parser returned by AbstractXmlParser,
            // not to this class.
            var parser = AbstractXmlParser.GetInstance().GetXmlParser();
            PojoClasses.IcodInfo icodInfo = parser.GetIcodInfo(xmlDoc);
            return icodInfo;
        }


        public PojoClasses.SaveCertificate ParseSaveCertificate(String content, String schema)
        {
            XmlDocument xmlDoc = PreParse(content, schema);
            PojoClasses.SaveCertificate saveCertificate = GetSaveCertificateResponse(xmlDoc);
            return saveCertificate;
        }

        /// <summary>
        /// Deserializes the whole root into SaveCertificate with XmlSerializer. Then, for each
        /// reported error, it locates the certificate element whose id equals blankNr and adds one
        /// ErrorMap per error element found beneath it. A missing root throws
        /// "error_parsing_savecertificate_cantfindroot".
        /// </summary>
        public PojoClasses.SaveCertificate GetSaveCertificateResponse(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            if (root == null) throw new AppParseException("error_parsing_savecertificate_cantfindroot");
            XmlSerializer ser = new XmlSerializer(typeof (PojoClasses.SaveCertificate));
            XmlReader xmlReader = XmlReader.Create(new StringReader(root.OuterXml));
            PojoClasses.SaveCertificate saveCertificate = (PojoClasses.SaveCertificate) ser.Deserialize(xmlReader);

            // A null list is replaced with an empty one, so the loop below and any callers can
            // always iterate it.
            if (saveCertificate.errorList == null)
                saveCertificate.errorList = new List<PojoClasses.CertificateError>();

            foreach (PojoClasses.CertificateError cError in saveCertificate.errorList)
            {
                //Find certificate
                XmlNode certificateNode =
                    root.SelectSingleNode("descendant::certificates/certificate[@id = '" + cError.blankNr + "']");
                // An error with no matching certificate element keeps whatever errorMaps
                // deserialization gave it.
                if (certificateNode == null) continue;

                //Find errors
                XmlNodeList errorTags = certificateNode.SelectNodes("descendant::error");
                if (errorTags == null || errorTags.Count == 0) continue;

                foreach (XmlElement errorTag in errorTags)
                {
                    if (errorTag == null) continue;
                    // Each error element is deserialized on its own into an ErrorMap.
                    XmlSerializer errorSerializer = new XmlSerializer(typeof(PojoClasses.ErrorMap));
                    XmlReader errorReader = XmlReader.Create(new StringReader(errorTag.OuterXml));
                    PojoClasses.ErrorMap errorMap = (PojoClasses.ErrorMap)errorSerializer.Deserialize(errorReader);
                    if (errorMap == null) continue;
                    // errorMsg is taken from the element's text after deserialization, replacing
                    // any value the serializer set for it.
                    errorMap.errorMsg = errorTag.InnerText;
                    // This relies on errorMaps already being a non-null collection on each
                    // CertificateError.
                    cError.errorMaps.Add(errorMap);

                }
            }

            return saveCertificate;
        }

        public PojoClasses.CertificateChanges ParseChanges(String content, String schema)
        {
            XmlDocument xmlDoc = PreParse(content, schema);
            PojoClasses.CertificateChanges certificateChanges = GetCertificateChanges(xmlDoc);
            return certificateChanges;
        }
        /// <summary>
        /// Without a clean element, the freshly constructed, empty CertificateChanges is returned.
        /// With one, the clean element itself is deserialized as CertificateChanges, replacing that
        /// object. Every certificate-change element anywhere in the document, not only inside
        /// clean, then fills a new certificateList. A missing root throws
        /// "error_parsing_changes_cantfindroot".
        /// </summary>
        public PojoClasses.CertificateChanges GetCertificateChanges(XmlDocument doc)
        {
            PojoClasses.CertificateChanges certificateChanges = new PojoClasses.CertificateChanges();
            XmlElement root = doc.DocumentElement;
            if (root == null) throw new AppParseException("error_parsing_changes_cantfindroot");

            //Unmarshal clean tag
            XmlNode cleanTag = root.SelectSingleNode("descendant::clean");
            if (cleanTag != null)
            {
                try
                {
                    XmlSerializer cleanSerializer = new XmlSerializer(typeof(PojoClasses.CertificateChanges));
                    XmlReader cleanReader = XmlReader.Create(new StringReader(cleanTag.OuterXml));
                    certificateChanges = (PojoClasses.CertificateChanges)cleanSerializer.Deserialize(cleanReader);
                }
                catch (Exception ex)
                {
                    throw new AppParseException("error_parsing_cleantag", ex);
                }

                try
                {
                    // One serializer is reused for every change node.
                    XmlSerializer changeSerializer = new XmlSerializer(typeof(PojoClasses.CertificateChange));
                    XmlNodeList certificateChangeNodes = root.SelectNodes("descendant::certificate-change");
                    // A fresh list replaces any certificateList produced by deserializing the
                    // clean tag.
                    certificateChanges.certificateList = new List<PojoClasses.CertificateChange>();
                    foreach (XmlElement certificateChangeNode in certificateChangeNodes)
                    {
                        XmlReader changeReader = XmlReader.Create(new StringReader(certificateChangeNode.OuterXml));
                        PojoClasses.CertificateChange change = (PojoClasses.CertificateChange)changeSerializer.Deserialize(changeReader);
                        // Null results from deserialization are skipped, not added.
                        if (change != null) certificateChanges.certificateList.Add(change);
                    }

                }
                catch (Exception ex)
                {
                    throw new AppParseException("error_parsing_certificate_changetag", ex);
                }
            }

            return certificateChanges;

        }


        /// <summary>
        /// Differs from PreParse in two ways. A missing schema record is an error
        /// ("error_loading_xsd_" plus the name), and content that fails validation returns null
        /// instead of throwing. Valid content has its whole root deserialized into ErrorMsg.
        /// </summary>
        public PojoClasses.ErrorMsg ParseError(String content, String schema)
        {
            XmlDocument xmlDoc = LoadXml(content);
            if (xmlDoc == null) throw new AppParseException("error_readingXml_" + schema);

            IXsdSchemaManager xsdSchemaManager = new XsdSchemaManager();

            XsdSchema xsdSchema = xsdSchemaManager.GetXsdSchemaByFileName(schema);
            if (xsdSchema == null) throw new AppParseException("error_loading_xsd_" + schema);
            String decryptedContent = xsdSchema.DecryptedContent;
            XmlDocument xsdDoc = LoadXml(decryptedContent);
            if (xsdDoc == null) throw new AppParseException("error_readingXml_" + schema);

            XmlSchemaValidator schemaValidator = new XmlSchemaValidator();
            bool isValid = schemaValidator.ValidXmlDoc(xmlDoc, "", decryptedContent);

            // Invalid content yields null here, so callers must test the result rather than rely
            // on an exception.
            if (!isValid) return null;


            //Parse respose

            XmlElement root = xmlDoc.DocumentElement;
            if (root == null) throw new AppParseException("error_parsing_errormsg_cantfindroot");
            XmlSerializer ser = new XmlSerializer(typeof (PojoClasses.ErrorMsg));
            XmlReader xmlReader = XmlReader.Create(new StringReader(root.OuterXml));
            PojoClasses.ErrorMsg errorMessage = (PojoClasses.ErrorMsg) ser.Deserialize(xmlReader);
            return errorMessage;


        }

        /// <summary>
        /// Applies the same schema checks as ParseError. It deserializes only the first error
        /// element below the root into ErrorMsgSim. A document without such an element returns
        /// null, as does content that fails validation.
        /// </summary>
        public PojoClasses.ErrorMsgSim ParseErrorSim(String content, String schema)
        {
            XmlDocument xmlDoc = LoadXml(content);
            if (xmlDoc == null) throw new AppParseException("error_readingXml_" + schema);

            IXsdSchemaManager xsdSchemaManager = new XsdSchemaManager();

            XsdSchema xsdSchema = xsdSchemaManager.GetXsdSchemaByFileName(schema);
            if (xsdSchema == null) throw new AppParseException("error_loading_xsd_" + schema);
            String decryptedContent = xsdSchema.DecryptedContent;
            XmlDocument xsdDoc = LoadXml(decryptedContent);
            if (xsdDoc == null) throw new AppParseException("error_readingXml_" + schema);

            XmlSchemaValidator schemaValidator = new XmlSchemaValidator();
            bool isValid = schemaValidator.ValidXmlDoc(xmlDoc, "", decryptedContent);

            if (!isValid) return null;

            //Parse response

            XmlElement root = xmlDoc.DocumentElement;
            if (root == null) throw new AppParseException("error_parsing_errormsg_cantfindroot");

            //find tag error
            XmlNode errorTag = root.SelectSingleNode("descendant::error");
            if (errorTag == null) return null;

            XmlSerializer ser = new XmlSerializer(typeof(PojoClasses.ErrorMsgSim));
            XmlElement el = (XmlElement) errorTag;
            XmlReader xmlReader = XmlReader.Create(new StringReader(el.OuterXml));
            PojoClasses.ErrorMsgSim errorMessage = (PojoClasses.ErrorMsgSim)ser.Deserialize(xmlReader);
            // msg is the element's text with surrounding whitespace removed. For example, "
            // Timeout \n" becomes "Timeout".
            errorMessage.msg = el.InnerText.Trim();
            return errorMessage;


        }


        /// <summary>
        /// Loads a report layout with XDocument and finds the TableObject named tblStatTable. For
        /// each StatList entry it appends a column and two cells. Each entry must be an object[]
        /// with at least two items. For example, two entries add Column1 and Column2, Row0 cells
        /// Cell01 and Cell02 holding stat[0], and Row1 cells Cell10 and Cell20 holding stat[1]. The
        /// returned stream starts at position 0.
        /// </summary>
        public Stream PrepareStatReport(CertificateStat certificateStat, string reportFile)
        {
            var xdoc = XDocument.Load(reportFile);
            // Every TableObject in the file needs a Name attribute, because Value is read on each
            // one while filtering.
            var statTableQueryTable = xdoc.Root.Descendants("TableObject").Where(t => t.Attribute("Name").Value == "tblStatTable");
            var statTable = statTableQueryTable.First();
            if (statTable == null) return null;
            for (int i = 0; i < certificateStat.StatList.Count; i++)
            {
                // The new column's name is built from the 1-based position, for example Column1
                // for index 0, and its width is fixed at 115.
                var column = new XElement("TableColumn", new XAttribute("Name", "Column" + (i + 1)), new XAttribute("Width", "115"));
                statTable.Add(column);


                // Row0 is looked up again on each pass. Its cells are centred and named "Cell0"
                // plus the 1-based index.
                var row0 = statTable.Descendants("TableRow").Where(e => e.Attribute("Name").Value == "Row0");
                var row0draw = row0.First();
                if (row0draw == null) return null;
                var stat = (object[]) certificateStat.StatList[i];
                var stat0 = new XElement("TableCell", new XAttribute("Name", "Cell0" + (i + 1)), new XAttribute("Border.Lines", "All"), new XAttribute("Text", stat[0].ToString()), new XAttribute("HorzAlign", "Center"), new XAttribute("VertAlign", "Center"));
                row0draw.Add(stat0);


                // Row1 cells are named with the index before the 0, for example Cell10, and their
                // text is right-aligned.
                var row1 = statTable.Descendants("TableRow").Where(e => e.Attribute("Name").Value == "Row1");
                var row1Draw = row1.First();
                if (row1Draw == null) return null;
                var stat1 = new XElement("TableCell", new XAttribute("Name", "Cell" + (i + 1) + "0"), new XAttribute("Border.Lines", "All"), new XAttribute("Text", stat[1].ToString()), new XAttribute("HorzAlign", "Right"), new XAttribute("VertAlign", "Center"));
                row1Draw.Add(stat1);

            }

            // The document's string form carries no XML declaration, so one is prepended. The text
            // is encoded as UTF-8 to match the encoding it declares.
            var newReport = Encoding.UTF8.GetBytes(@"<?xml version=""1.0"" encoding=""utf-8""?>" + xdoc);
            return new MemoryStream(newReport);
            
        }

        /// <summary>
        /// Holds the only XmlParser the class creates. The runtime runs a static constructor once,
        /// on first use of the type, so Instance always gets the same object.
        /// </summary>
        private class Nested
        {
            internal static readonly XmlParser XmlParser;

            static Nested()
            {
                XmlParser = new XmlParser();
            }
        }
    }
}
