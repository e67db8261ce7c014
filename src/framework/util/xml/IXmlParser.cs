using System.Xml;
using JalvaTor.Framework.util.xml.PojoClasses;

namespace JalvaTor.Framework.util.xml
{
    /// <summary>
    /// Интерфейс работы с xml для синхронизации справочников
    /// на стороне АРМ
    /// </summary>
    public interface IXmlParser
    {
        /// <summary>
        /// Строит список объектов, содержащих полную информацию
        /// о ключе защиты по данным в файле icod.xml
        /// </summary>
        /// <param name="doc">Данные в файле icod.xml</param>
        /// <returns>Сконструированный список</returns>
        IcodInfo GetIcodInfo(XmlDocument doc);
    }
}
