/*
 * Defines the event-argument types used for internet sync notifications, all grouped as nested
 * classes of one static container. Each type receives its payload through its constructor: a URL,
 * a content stream, or a parsed response object. The payload is then exposed as a property, and
 * only ConnectionEventArgs.Url can be changed after construction. Two types extend others:
 * PostCertificatesEventArgs adds reference numbers to a URL, and ProgramUpdateFileRecieveEventArgs
 * adds a file name to a stream and file version.
 */
using System.Collections.Generic;
using System.IO;
using JalvaTor.Framework.util.xml.PojoClasses;
using System;

namespace JalvaTor.Framework.events
{
    public static class InternetSyncEventArgs
    {
        /// <summary>
        /// The Url setter is public, so a handler can replace the address, and
        /// PostCertificatesEventArgs inherits this mutable URL.
        /// </summary>
        public class ConnectionEventArgs : EventArgs
        {
            private string url;

            public string Url
            {
                get { return url; }
                set { url = value; }
            }

            public ConnectionEventArgs(string url)
            {
                this.url = url;
            }
        }

        public class ContentEventArgs : EventArgs
        {
            /// <summary>
            /// Only the stream reference is kept, so readers share the stream and its position with
            /// whoever created it; nothing here disposes it.
            /// </summary>
            private readonly Stream _content;

            public Stream Content
            {
                get { return _content; }
            }

            public ContentEventArgs(Stream content)
            {
                _content = content;
            }
        }

        public class HelloResponseEventArgs : EventArgs
        {
            private HelloResponse response;

            public HelloResponse Response
            {
                get { return response; }
            }

            public HelloResponseEventArgs(HelloResponse response)
            {
                this.response = response;
            }
        }

        public class IcodEventArgs : EventArgs
        {
            private IcodInfo icodInfo;

            public IcodInfo IcodInfo
            {
                get { return icodInfo; }
            }

            public IcodEventArgs(IcodInfo icodInfo)
            {
                this.icodInfo = icodInfo;
            }
        }

        public class VersionsEventArgs : EventArgs
        {
            /// <summary>
            /// The type is fully qualified because both System and the PojoClasses namespace are
            /// imported, and an unqualified Version would clash with System.Version.
            /// </summary>
            private util.xml.PojoClasses.Version version;

            public util.xml.PojoClasses.Version Version
            {
                get { return version; }
            }

            public VersionsEventArgs(util.xml.PojoClasses.Version version)
            {
                this.version = version;
            }
        }

        public class PostCertificatesEventArgs : ConnectionEventArgs
        {
            private IList<string> referenceNr;

            public IList<string> ReferenceNr
            {
                get { return referenceNr; }
            }

            /// <summary>
            /// The base constructor runs first and stores the URL; then the reference list is
            /// stored by reference, so later changes the caller makes to it are visible through
            /// ReferenceNr.
            /// </summary>
            public PostCertificatesEventArgs(IList<string> referenceNr, string url)
                : base(url)
            {
                this.referenceNr = referenceNr;
            }
        }

        public class PostedCertificatesEventArgs : EventArgs
        {
            private SaveCertificate saveCertificate;

            public SaveCertificate SaveCertificate
            {
                get { return saveCertificate; }
            }

            public PostedCertificatesEventArgs(SaveCertificate saveCertificate)
            {
                this.saveCertificate = saveCertificate;
            }
        }

        public class CertificateChangesEventArgs : EventArgs
        {
            private CertificateChanges certificateChanges;

            public CertificateChanges CertificateChanges
            {
                get { return certificateChanges; }
            }

            public CertificateChangesEventArgs(CertificateChanges certificateChanges)
            {
                this.certificateChanges = certificateChanges;
            }
        }

        public class ReferenceFileRecieveEventArgs : EventArgs
        {
            /// <summary>
            /// The content stream and its FileVersion are stored together, so a handler can tell
            /// which version the received bytes belong to.
            /// </summary>
            private readonly Stream _content;
            private readonly FileVersion _fileVersion;

            public Stream Content
            {
                get { return _content; }
            }

            public FileVersion FileVersion
            {
                get { return _fileVersion; }
            }

            public ReferenceFileRecieveEventArgs(Stream content, FileVersion fileVersion)
            {
                _content = content;
                _fileVersion = fileVersion;
            }
        }

        public class ProgramUpdateFileRecieveEventArgs : ReferenceFileRecieveEventArgs
        {
            private string _fileName;

            /// <summary>
            /// The base constructor stores the content and version before the file name is
            /// assigned.
            /// </summary>
            public ProgramUpdateFileRecieveEventArgs(Stream content, FileVersion fileVersion, string fileName)
                : base(content, fileVersion)
            {
                _fileName = fileName;
            }

            public string FileName
            {
                get { return _fileName; }
            }
        }
    }
}
