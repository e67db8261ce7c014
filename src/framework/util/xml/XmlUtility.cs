/*
 * Turns objects into XML strings and back with XmlSerializer. The serializer is built from the
 * object's runtime type or from the requested type parameter. Output goes to a StringBuilder
 * through an invariant-culture StringWriter, so the XML declaration names utf-16 as its encoding.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Globalization;

namespace JalvaTor.Framework.util.xml
{
    public class XmlUtility
    {
        /// <summary>
        /// A null object gives an empty string. nameSpace is declared as the default namespace with
        /// an empty prefix, and this replaces the usual xsi and xsd declarations.
        /// </summary>
        public static string Obj2XmlStr(Object obj, string nameSpace)
        {
            if (obj == null) return string.Empty;

            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            StringBuilder builder = new StringBuilder();
            StringWriter buffer = new StringWriter(builder, CultureInfo.InvariantCulture);

            serializer.Serialize(buffer, obj,
                                 new XmlSerializerNamespaces(new[] {new XmlQualifiedName("", nameSpace)}));

            return builder.ToString();
        }

        public static string Obj2XmlStr(Object obj)
        {
            if (obj == null) return string.Empty;

            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            StringBuilder builder = new StringBuilder();
            StringWriter buffer = new StringWriter(builder, CultureInfo.InvariantCulture);

            // One empty qualified name stops XmlSerializer from adding its default xsi and xsd
            // namespace declarations to the root.
            serializer.Serialize(buffer, obj,
                                 new XmlSerializerNamespaces(
                                     new[] { new XmlQualifiedName(string.Empty) }));

            return builder.ToString();
        }

        public static T XmlStr2Obj<T>(string xml)
        {
            // Null gives default(T), null for reference types. An empty string gives a new T from
            // its parameterless constructor without parsing. Malformed XML makes Deserialize throw
            // InvalidOperationException.
            if (xml == null) return default(T);
            if (xml == String.Empty) return (T)Activator.CreateInstance(typeof(T));

             StringReader reader = new StringReader(xml);
             XmlSerializer serializer = new XmlSerializer(typeof(T));
             return (T)serializer.Deserialize(reader);
        }
    }
}
