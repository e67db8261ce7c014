using System.ComponentModel;

namespace JalvaTor.Framework.util.enumeration
{
    /// <summary>
    /// Тип контрагента
    /// </summary>
    public enum ContragentType
    {
        /// <summary>
        /// Отправитель/Экспортёр
        /// </summary>
        [Description("lable_contragent_type_senderexporter")]
        SenderExporter = 0,

        /// <summary>
        /// Получатель/Импортёр
        /// </summary>
        [Description("lable_contragent_type_recipientimporter")]
        RecipientImporter = 1,
    }
}
