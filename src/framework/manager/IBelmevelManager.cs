using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// Manager for TPP records, which are looked up by numeric TPP code. Clear deletes all of them.
    /// </summary>
    public interface IBelmevelManager : IModelManager<Belmevel>
    {
        /// <summary>
        /// Возвращает модель ТПП по указанному коду ТПП
        /// </summary>
        /// <param name="belmevelNr">Код ТПП</param>
        /// <returns>Модель ТПП</returns>
        Belmevel GetBelmevelByNr(int belmevelNr);

        /// <summary>
        /// Deletes all TPPs from DB.
        /// </summary>
        void Clear();
    }
}
