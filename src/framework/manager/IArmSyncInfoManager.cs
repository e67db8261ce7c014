using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// This createModel overload builds a new sync record from the ARM and the previous record,
    /// unlike the inherited createModel(MODEL).
    /// </summary>
    public interface IArmSyncInfoManager: IModelManager<ArmSyncInfo>
    {
        /// <summary>
        /// Создаёт новую модель сведений о последней синхронизации.
        /// </summary>
        /// <param name="arm">АРМ, синхронизация которого производится</param>
        /// <param name="armSyncInfo">Последние сведения о синхронизации</param>
        /// <returns>Новая модель сведений о последней синхронизации</returns>
        ArmSyncInfo createModel(Arm arm, ArmSyncInfo armSyncInfo);

        /// <summary>
        /// Возвращает последние сведения о работе АРМ
        /// </summary>
        /// <param name="arm">АРМ</param>
        /// <returns>Последние сведения о работе АРМ</returns>
        ArmSyncInfo GetLastArmSyncInfo(Arm arm);
    }
}
