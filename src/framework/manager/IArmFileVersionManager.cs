using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// Offers the same GetArmFileVersion lookup as IArmManager, on the ArmFileVersion manager
    /// itself.
    /// </summary>
    public interface IArmFileVersionManager : IModelManager<ArmFileVersion>
    {
        /// <summary>
        /// Возвращает текущую версию файла справочника АРМ, указанной
        /// в параметре.
        /// </summary>
        /// <param name="arm">АРМ</param>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Текущая версия файла справочника АРМ</returns>
        ArmFileVersion GetArmFileVersion(Arm arm, string fileName);
    }
}
