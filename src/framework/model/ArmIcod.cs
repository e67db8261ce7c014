using JalvaTor.Framework.util.xml.PojoClasses;

namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Ключ защиты АРМа (icod)
    /// </summary>
    public class ArmIcod : AbstractModel
    {
        /// <summary>
        /// Данные icod-сообщения
        /// </summary>
        public virtual byte[] Icod { get; set; }

        public virtual Arm Arm { get; set; }

        /// <summary>
        /// Сведения о ключе защиты (не хранятся, заполняются ArmIcodManager.SetIcodInfo)
        /// </summary>
        public virtual IcodInfo IcodInfo { get; set; }
    }
}
