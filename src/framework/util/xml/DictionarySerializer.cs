/*
 * Lets XmlSerializer write and read a string-keyed dictionary inside the serializer's own root
 * element. The dictionary becomes a <dictionary> element with one <item><key/><value/></item>
 * entry per pair. Values are written with ToString and read back as strings, so after a round trip
 * every value is a string, whatever its original type.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
 
namespace JalvaTor.Framework.util.xml
{
    public class DictionarySerializer : IXmlSerializable
    {
        public IDictionary<string, object> dictionary;
 
        public DictionarySerializer()
        {
            this.dictionary = new Dictionary<string, object>();
        }
 
        public DictionarySerializer(IDictionary<string, object> dictionary)
        {
            this.dictionary = dictionary;
        }
 
        #region Static functions
 
        public static void Serialize(IDictionary<string, object> dictionary, Stream stream)
        {            
            DictionarySerializer ds= new DictionarySerializer(dictionary);
            XmlSerializer serializer = new XmlSerializer(typeof(DictionarySerializer));
            serializer.Serialize(stream, ds);
        }
 
        /// <summary>
        /// The default constructor supplies the empty dictionary that ReadXml fills.
        /// </summary>
        public static IDictionary<string, object> Deserialize(Stream stream)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DictionarySerializer));
            DictionarySerializer ds = (DictionarySerializer)serializer.Deserialize(stream);
            return ds.dictionary;
        }
 
        #endregion

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
 
        public void ReadXml(XmlReader reader)
        {
            // Steps from the serializer's root element onto its first child before reading
            // <dictionary>.
            reader.Read();
            reader.ReadStartElement("dictionary");
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
 
                string key = reader.ReadElementString("key");
                string value = reader.ReadElementString("value");
                reader.ReadEndElement();
                // Skips whitespace between items so the loop test sees the next item or the
                // closing </dictionary>.
                reader.MoveToContent();
                // A duplicate key makes Add throw.
                dictionary.Add(key, value);
            }
            reader.ReadEndElement();
        }
 
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("dictionary");
            foreach (string key in dictionary.Keys)
            {
                object value = dictionary[key];               
                writer.WriteStartElement("item");
                writer.WriteElementString("key", key.ToString());
                // A null value throws here at ToString.
                writer.WriteElementString("value", value.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

    }
}
