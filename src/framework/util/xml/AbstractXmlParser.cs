/*
 * Exposes a static parser holder that stays null until a derived class sets Instance, and defaults
 * GetXmlParser to the shared XmlParserImpl.
 */
namespace JalvaTor.Framework.util.xml
{


    public abstract class AbstractXmlParser
    {
        protected static AbstractXmlParser Instance;
        public static AbstractXmlParser GetInstance()
        {
            return Instance;
        }
        public virtual IXmlParser GetXmlParser()
        {
            return XmlParserImpl.GetInstance();
        }
    }
}
