using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// Schemas are looked up by the file name of the XSD, not by model identifier.
    /// </summary>
    public interface IXsdSchemaManager : IModelManager<XsdSchema>
    {
        /// <summary>
        /// Возвращает схему xsd из базы данных по имени файла, соответствующего
        /// схеме.
        /// </summary>
        /// <param name="name">Имя файла xsd схемы</param>
        /// <returns>Модель с данными xsd схемы</returns>
        XsdSchema GetXsdSchemaByFileName(string name);
    }
}
