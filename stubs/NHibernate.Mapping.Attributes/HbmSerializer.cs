// Stand-in for NHibernate.Mapping.Attributes.HbmSerializer, which NuGet does not serve.
// The real one builds mappings from attributes on the classes; this one writes the
// assembly's embedded *.hbm.xml mapping documents to the stream as one mapping document.
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace NHibernate.Mapping.Attributes
{
    public class HbmSerializer
    {
        private const string MappingNamespace = "urn:nhibernate-mapping-2.2";

        /// <summary>
        /// Checks that every embedded mapping is a hibernate-mapping document.
        /// </summary>
        public bool Validate { get; set; }

        public void Serialize(Stream stream, Assembly assembly)
        {
            var result = new XmlDocument();
            XmlElement root = result.CreateElement("hibernate-mapping", MappingNamespace);
            result.AppendChild(result.CreateXmlDeclaration("1.0", "utf-8", null));
            result.AppendChild(root);

            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (!name.EndsWith(".hbm.xml", StringComparison.OrdinalIgnoreCase)) continue;
                var doc = new XmlDocument();
                using (Stream resource = assembly.GetManifestResourceStream(name))
                {
                    doc.Load(resource);
                }
                XmlElement mapping = doc.DocumentElement;
                if (Validate && (mapping.LocalName != "hibernate-mapping" || mapping.NamespaceURI != MappingNamespace))
                    throw new InvalidOperationException("Resource " + name + " is not a hibernate-mapping document");
                foreach (XmlAttribute attribute in mapping.Attributes)
                {
                    if (attribute.Prefix != "xmlns" && attribute.Name != "xmlns" && !root.HasAttribute(attribute.Name))
                        root.SetAttribute(attribute.Name, attribute.Value);
                }
                foreach (XmlNode child in mapping.ChildNodes)
                {
                    root.AppendChild(result.ImportNode(child, true));
                }
            }
            result.Save(stream);
        }
    }
}
