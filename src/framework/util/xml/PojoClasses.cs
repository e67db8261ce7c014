/*
 * Plain data classes for connection settings, file version lists, Icod details and server XML
 * responses. Most hold only public fields. The XML-mapped ones use XmlSerializer attributes. Where
 * the wire format differs from the shape the code uses, an ignored field holds the data and a
 * public property converts it to an array or a formatted date string. Version filters
 * fileVersionList by file name, and SaveCertificate and CertificateError turn parsed errors into
 * multi-line text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Linq;
using System.Globalization;

namespace JalvaTor.Framework.util.xml
{
    namespace PojoClasses
    {
        public class  ProtoCfgInfo
        {
            public string host;
            public int?   port;
            public string path;
            /// <summary>
            /// proto holds "https" unless the creator sets it.
            /// </summary>
            public string proto = "https";
            public int?  order;
        }

        public class HelloResponse
        {
            public string protoVersion;
            public IList<string>  msgList;
            public IList<ProtoCfgInfo> cdbCfg;
            public IList<ProtoCfgInfo> simCfg;
        }

        public class FileVersion
        {
            public string name;
            public string version;
            public string url;
        }

        public class Version
        {
            public IList<FileVersion> fileVersionList;
            public DateTime? certLastDate;


            /// <summary>
            /// Matches the whole name exactly, with case, and returns the first match or null.
            /// fileVersionList and every name in it must be non-null.
            /// </summary>
            public FileVersion GetFileVersion(string fileName)
            {
                IEnumerable<FileVersion> retFileVersion = fileVersionList.Where(fileVersion => fileVersion.name.Equals(fileName));

                return retFileVersion.Count() == 0 ? null : retFileVersion.ToList()[0];
            }

            public IList<FileVersion> GetReferencesVersion()
            {
                // A substring test, so any name containing ".cod" anywhere matches; an empty list
                // is returned rather than null.
                IEnumerable<FileVersion> retFileVersion =
                    fileVersionList.Where(fileVersion => fileVersion.name.Contains(".cod"));

                return retFileVersion.Count() == 0 ? new List<FileVersion>() : retFileVersion.ToList();
            }

            public FileVersion GetArmFileVersion()
            {
                // First entry named exactly "program", or null.
                IEnumerable<FileVersion> retFileVersion =
                   fileVersionList.Where(fileVersion => fileVersion.name.Equals("program"));

                return retFileVersion.Count() == 0 ? null : retFileVersion.First();
            }

            public FileVersion GetUpdateArmFileVersion()
            {
                // First entry named exactly "restorator", or null.
                IEnumerable<FileVersion> retFileVersion =
                   fileVersionList.Where(fileVersion => fileVersion.name.Equals("restorator"));

                return retFileVersion.Count() == 0 ? null : retFileVersion.First();
            }

            public IList<FileVersion> GetXsdVersion()
            {
                // Substring test like GetReferencesVersion, here for ".xsd"; never returns null.
                IEnumerable<FileVersion> retFileVersion =
                    fileVersionList.Where(fileVersion => fileVersion.name.Contains(".xsd"));

                return retFileVersion.Count() == 0 ? new List<FileVersion>() : retFileVersion.ToList();
            }
        }
        public class IcodInfo
        {
            public string serverAddr;
            public string belmevelName;
            public string armKey;
            public string sertType;
            public int    belmevelNr;
            public int    armNr;
            public int    serverPort;
            public IList<BelmevelInfo> belmevelInfos = new List<BelmevelInfo>();
            public DateTime keyExpiration;
            public string belmevelCity;
            public int    armId;

            public string belmevelNrStr; 
        }

        
        public class BelmevelInfo
        {
            public string name;
            public string address;
            public string city;
            public string sertType;
        }

        /// <summary>
        /// Maps a dataPacket root with status and status-text elements and a certificates array of
        /// certificate items.
        /// </summary>
        [XmlRoot("dataPacket")]
        public class SaveCertificate
        {
            [XmlElement("status")]
            public uint status;
            [XmlElement("status-text")]
            public string statusText;

            
            /// <summary>
            /// errorList is what code works with; XmlSerializer skips it and goes through Errors.
            /// </summary>
            [XmlIgnore]
            public IList<CertificateError> errorList = new List<CertificateError>();

            [XmlIgnore]
            public string xmlContent;

            [XmlArray("certificates")]
            [XmlArrayItem("certificate", typeof (CertificateError))]
            public CertificateError[] Errors
            {
                // Copies the list into a new array on every read, so changing the array does not
                // touch errorList.
                get
                {
                    CertificateError[] certificateErrors = new CertificateError[this.errorList.Count];
                    this.errorList.CopyTo(certificateErrors, 0);
                    return certificateErrors;
                }
                set
                {
                    // A null array leaves the current list in place; any other array replaces it
                    // with a new list.
                    if (value != null)
                        this.errorList = new List<CertificateError>(value);
                }
            }

            [XmlIgnore]
            public String GetErrorString
            {
                get
                {
                    // Starts with statusText and a period. Each certificate then adds a line with
                    // a fixed Russian label, its blankNr, " - " and its status text. Below it come
                    // tab-indented lines, one per ErrorMap, each with an optional field label and
                    // property before errorMsg and ";". A blank line follows each certificate.
                    // With statusText "Fail" and one error "12"/"bad" holding property "x" and
                    // message "m", the output is "Fail. <label> 12 - bad.\n\t <field label> x
                    // m;\n\n".
                    StringBuilder errorStringBuilder = new StringBuilder(this.statusText + ".");
                    foreach (CertificateError error in errorList)
                    {
                         errorStringBuilder.Append(" Номер бланка: ").Append(error.blankNr)
                            .Append(" - ").Append(error.statusText).Append(".\n");
                        foreach (ErrorMap errorMap in error.errorMaps)
                        {
                            errorStringBuilder.Append("\t");
                            if (!String.IsNullOrEmpty(errorMap.property))
                            {
                                errorStringBuilder.Append(" поле ").Append(errorMap.property + " ");
                            }
                            errorStringBuilder.Append(errorMap.errorMsg).Append(";\n");
                        }

                        errorStringBuilder.Append("\n");
                    }
                    return errorStringBuilder.ToString();

                }
            }

            public String GetErrorStringByBlankNo(string blankNo)
            {

                // Compares blankNr exactly, so every entry must have a non-null blankNr.
                IEnumerable<CertificateError> errors = from error in errorList
                                                       where error.blankNr.Equals(blankNo)
                                                       select error;

                // No match gives an empty string; otherwise the first match's own text, without
                // the packet's statusText.
                if (errors.Count() == 0)
                    return string.Empty;
                else
                    return errors.First().GetErrorString;
            }
        }

     
        public class CertificateError
        {
            [XmlAttribute("id")]
            public string blankNr;

            [XmlAttribute("status")]
            public uint status;

            [XmlAttribute("status-text")]
            public string statusText;

            /// <summary>
            /// Same pattern as SaveCertificate.Errors: the property copies errorMaps into a fresh
            /// array on read, and on write replaces it unless null.
            /// </summary>
            [XmlArray("certificate")]
            [XmlArrayItem("error", typeof(ErrorMap))]
            public ErrorMap[] Error
            {
                get
                {
                    ErrorMap[] errorsList = new ErrorMap[this.errorMaps.Count];
                    this.errorMaps.CopyTo(errorsList, 0);
                    return errorsList;
                }
                set
                {
                    if (value != null)
                        this.errorMaps = new List<ErrorMap>(value);
                }
            }

            [XmlIgnore]
            public IList<ErrorMap> errorMaps = new List<ErrorMap>();
           
      

            [XmlIgnore]
            public String GetErrorString
            {
                get
                {
                    StringBuilder errorStringBuilder = new StringBuilder();
                    // Same layout as one certificate's block inside
                    // SaveCertificate.GetErrorString, but without the leading space before the
                    // label.
                    errorStringBuilder.Append("Номер бланка: ").Append(this.blankNr).Append(" - ")
                        .Append(this.statusText).Append(".\n");
                     foreach (ErrorMap error in errorMaps)
                     {
                         errorStringBuilder.Append("\t");
                         if (!String.IsNullOrEmpty(error.property))
                         {
                             errorStringBuilder.Append(" поле ").Append(error.property + " ");
                         }
                         errorStringBuilder.Append(error.errorMsg).Append(";\n");
                     }

                     errorStringBuilder.Append("\n");
                     return errorStringBuilder.ToString();

                }
            }
        }

        [XmlRoot("error")]
        public class ErrorMap
        {
            [XmlAttribute("code")]
            public uint code;
            [XmlAttribute("property")]
            public String property;

            /// <summary>
            /// Not read from or written to XML by XmlSerializer, so any value must be assigned in
            /// code.
            /// </summary>
            [XmlIgnore]
            public string errorMsg;
        }


        [XmlRoot("clean")]
        public class CertificateChanges
        {

            [XmlIgnore]
            public DateTime date;

            /// <summary>
            /// The date goes to and from XML as a two-digit day, two-digit month and four-digit
            /// year, separated by dots. ParseExact throws FormatException for any other shape, for
            /// example a year-first string.
            /// </summary>
            [XmlAttribute("date")]
            public string XmlDate
            {
                get
                {
                    return date.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
                }
                set
                {
                    date = DateTime.ParseExact(value, "dd.MM.yyyy", CultureInfo.InvariantCulture);                    
                }
            }

            [XmlAttribute("store")]
            public uint store;

            /// <summary>
            /// Not part of the XML form of this class.
            /// </summary>
            [XmlIgnore]
            public IList<CertificateChange> certificateList;
        }

        [XmlRoot("certificate-change")]
        public class CertificateChange
        {
            [XmlAttribute]
            public int id;

            [XmlIgnore]
            public DateTime date;
            

            /// <summary>
            /// Written as day.month.year followed by a 24-hour hour:minute and parsed back with the
            /// same pattern; the time part is required when parsing.
            /// </summary>
            [XmlAttribute("date")]
            public string XmlDate
            {
                get
                {
                    return date.ToString("dd.MM.yyyy HH:mm");
                }
                set
                {
                    date = DateTime.ParseExact(value, "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
                }
            }

            [XmlAttribute]
            public int oldBlankNo;

            [XmlAttribute]
            public string oldReferenceNo;

            [XmlAttribute]
            public int oldStatus;

            [XmlAttribute]
            public int newBlankNo;

            [XmlAttribute]
            public string  newReferenceNo;

            [XmlAttribute]
            public int     newStatus;

            /// <summary>
            /// With no attribute, XmlSerializer writes these public fields as child elements, not
            /// attributes.
            /// </summary>
            public string oldBlankNoStr;
            public string newBlankNoStr;
        }

        /// <summary>
        /// Reads the same dataPacket status elements as SaveCertificate without the certificates
        /// array, so it suits replies that carry only a status.
        /// </summary>
        [XmlRoot("dataPacket")]
        public class ErrorMsg
        {
            [XmlElement("status")]
            public uint status;
            [XmlElement("status-text")]
            public string statusText;
        }

        /// <summary>
        /// Takes code from an attribute and msg from a nested error element inside the error root.
        /// </summary>
        [XmlRoot("error")]
        public class ErrorMsgSim
        {
            [XmlAttribute("code")]
            public uint   code;
            [XmlElement("error")]
            public string msg;
        }
    }
}
