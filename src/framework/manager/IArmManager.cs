using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// An ARM is identified by two numbers: the TPP code and the ARM's serial number within that
    /// TPP. The serial number alone is therefore not a full key. GetArm is meant for a database
    /// that holds a single ARM.
    /// </summary>
    public interface IArmManager: IModelManager<Arm>
    {
        /// <summary>
        /// Возвращает модель АРМа по указанному коду ТПП (3 байта)
        /// и серийному номеру АРМа в рамках ТПП (5 байт)
        /// </summary>
        /// <param name="belmevelNr">Код ТПП</param>
        /// <param name="armNr">Серийный номер АРМа</param>
        /// <returns>Модель АРМа</returns>
        Arm GetArmByBelmevelNrArmNr(int belmevelNr, int armNr);

        /// <summary>
        /// Возвращает единственный АРМ из базы данных
        /// </summary>
        /// <returns>АРМ</returns>
        Arm GetArm();

        /// <summary>
        /// Возвращает текущую версию файла справочника АРМ, указанной
        /// в параметре.
        /// </summary>
        /// <param name="arm">АРМ</param>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Текущая версия файла справочника АРМ</returns>
        ArmFileVersion GetArmFileVersion(Arm arm, string fileName);

        /// <summary>
        /// Clears all ARM data from DB.
        /// </summary>
        void Clear();

        /// <summary>
        /// Загружает настройки АРМ
        /// </summary>
        /// <param name="arm">АРМ</param>
        void LoadArmSettings(Arm arm);

        /// <summary>
        /// Сохраняет настройки АРМ
        /// </summary>
        /// <param name="arm">АРМ</param>
        void SaveArmSettings(Arm arm);

    }
}
