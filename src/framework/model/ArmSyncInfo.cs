using System;

namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Сведения о синхронизации АРМа
    /// </summary>
    public class ArmSyncInfo : AbstractModel
    {
        public virtual Arm Arm { get; set; }

        public virtual string FullSoftwareVersion { get; set; }

        /// <summary>
        /// Идентификатор последнего полученного изменения
        /// </summary>
        public virtual int LastChangeId { get; set; }

        public virtual DateTime SyncDate { get; set; }

        /// <summary>
        /// Тип синхронизации (значение SyncType)
        /// </summary>
        public virtual int SyncType { get; set; }
    }
}
