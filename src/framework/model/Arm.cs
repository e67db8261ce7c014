using System.Collections.Generic;

namespace JalvaTor.Framework.model
{
    /// <summary>
    /// АРМ (рабочее место)
    /// </summary>
    public class Arm : AbstractModel
    {
        public Arm()
        {
            ArmSyncInfos = new List<ArmSyncInfo>();
            ArmFileVersion = new List<ArmFileVersion>();
        }

        /// <summary>
        /// Серийный номер АРМа в рамках ТПП
        /// </summary>
        public virtual int Idx { get; set; }

        /// <summary>
        /// ТПП
        /// </summary>
        public virtual Belmevel Belmevel { get; set; }

        /// <summary>
        /// Версия ПО ("major.minor")
        /// </summary>
        public virtual string Version { get; set; }

        /// <summary>
        /// Полная версия ПО
        /// </summary>
        public virtual string ArmFullVersion { get; set; }

        /// <summary>
        /// Ключ защиты АРМа
        /// </summary>
        public virtual ArmIcod ArmIcod { get; set; }

        /// <summary>
        /// Сведения о синхронизациях, последние первыми
        /// </summary>
        public virtual IList<ArmSyncInfo> ArmSyncInfos { get; set; }

        /// <summary>
        /// Версии файлов справочников АРМа
        /// </summary>
        public virtual IList<ArmFileVersion> ArmFileVersion { get; set; }
    }
}
