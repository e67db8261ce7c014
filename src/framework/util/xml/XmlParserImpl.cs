/*
 * Parses a key XML document into an IcodInfo: server address and port, key, Arm number, expiration
 * date, Belmevel name and number, an optional city, and a fixed certificate type. Each required
 * element must be present and non-empty, and numeric ones must parse as integers; otherwise
 * AppParseException is thrown with a message key naming the field. The parser is one lazily
 * created instance reached through GetInstance.
 */
namespace JalvaTor.Framework.util.xml
{
    using System;

    using JalvaTor.Framework.exception;
    using JalvaTor.Framework.util.enumeration;
    using JalvaTor.Framework.util.xml.PojoClasses;

    public class XmlParserImpl : IXmlParser
    {
        private static XmlParserImpl _instance;

        public static IXmlParser GetInstance()
        {
            // Created on the first call; later calls return the same object.
            if (null == _instance)
            {
                _instance = new XmlParserImpl();
            }
            return _instance;
        }

        /// <summary>
        /// Получить информацию по ключу
        /// </summary>
        /// <param name="doc">
        /// </param>
        /// <returns>The icod info.
        /// </returns>
        public IcodInfo GetIcodInfo(System.Xml.XmlDocument doc)
        {
            // A missing document or root yields null rather than an exception, so callers must
            // handle null.
            if (doc == null)
            {
                return null;
            }
            System.Xml.XmlElement root = doc.DocumentElement;
            if (null == root)
            {
                return null;
            }

            IcodInfo icodInfo = new IcodInfo();

            // Takes the first element with this tag anywhere below the root; the XmlNodeList
            // indexer gives null when there is none, which the check then reports.
            System.Xml.XmlElement el = (System.Xml.XmlElement)root.GetElementsByTagName("url")[0];
            if (null == el || string.IsNullOrEmpty(el.InnerText))
                { throw new AppParseException("error_parse_icod_url"); }

            string url = el.InnerText;
            string[] splURL = url.Split(new Char[] { ':' });
            int port;
            
            if (2 == splURL.Length)
            {
                splURL[1] = splURL[1].EndsWith("/") ? splURL[1].Substring(0, splURL[1].Length - 1) : splURL[1];
                if (!int.TryParse(splURL[1], out port))  { throw new AppParseException("error_parse_icod_url"); }

                icodInfo.serverAddr = splURL[0];
                icodInfo.serverPort = port;
            }
            else { throw new AppParseException("error_parse_icod_url"); }

            el = (System.Xml.XmlElement)root.GetElementsByTagName("belmevelKey")[0];
            if (null == el || string.IsNullOrEmpty(el.InnerText))
                { throw new AppParseException("error_parse_icod_armkey"); }

            icodInfo.armKey = el.InnerText;

            el = (System.Xml.XmlElement)root.GetElementsByTagName("NumLocale")[0];
            int armnr;
            // NumLocale becomes the Arm number and must parse as an integer.
            if (null == el || string.IsNullOrEmpty(el.InnerText) || !int.TryParse(el.InnerText, out armnr))
                { throw new AppParseException("error_parse_icod_numlocale"); }

            icodInfo.armNr = armnr;

            el = (System.Xml.XmlElement)root.GetElementsByTagName("dateEnd")[0];
            if (null == el || string.IsNullOrEmpty(el.InnerText))
                { throw new AppParseException("error_parse_icod_kend"); }

            // The date text is converted by DateUtil.GetDateFromString with no TryParse check in
            // this method.
            icodInfo.keyExpiration = DateUtil.GetDateFromString(el.InnerText);

            el = (System.Xml.XmlElement)root.GetElementsByTagName("belmevelName")[0];
            if (null == el || string.IsNullOrEmpty(el.InnerText))
                { throw new AppParseException("error_parse_icod_tppname"); }

            icodInfo.belmevelName = el.InnerText;

            el = (System.Xml.XmlElement)root.GetElementsByTagName("belmevelNumber")[0];
            int tppnr;
            if (null == el || string.IsNullOrEmpty(el.InnerText) || !int.TryParse(el.InnerText, out tppnr))
                { throw new AppParseException("error_parse_icod_tppn"); }

            icodInfo.belmevelNr = tppnr;
            // The number is kept both as an int and as its original text, so a value such as "007"
            // keeps its leading zeros in belmevelNrStr.
            icodInfo.belmevelNrStr = el.InnerText;

            el = (System.Xml.XmlElement)root.GetElementsByTagName("belmevelCity")[0];
            // City is optional and stays unset when absent or empty.
            if (null != el && !string.IsNullOrEmpty(el.InnerText))
            {
                icodInfo.belmevelCity = el.InnerText;
            }


            // The certificate type is always TTS, whatever the document contains.
            icodInfo.sertType = CertificateType.TTS.ToString();
            return icodInfo;

        }
    }
}
