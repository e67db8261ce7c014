namespace JalvaTor.Framework.util.enumeration
{
    /// <summary>
    /// Права на функционал
    /// </summary>
    public enum FunctionalPermission
    {
        /// <summary>
        /// Может менять пароль
        /// </summary>
        change_password = 0x0000,

        /// <summary>
        /// Может создавать архив
        /// </summary>
        ldb_create_archive = 0x0001,

        /// <summary>
        /// Может восстанавливать архив
        /// </summary>
        ldb_restore_from_archive = 0x0002,

        /// <summary>
        /// Может модифицировать параметры АРМа
        /// </summary>
        arm_modify = 0x0003,

        /// <summary>
        /// Может импортировать свой справочник отправителей/экспортеров
        /// и получателей/импортеров.
        /// </summary>
        cdb_import = 0x0004,

        /// <summary>
        /// Доступен ли раздел "Контрагенты"
        /// </summary>
        frm_contragents = 0x0005,

        /// <summary>
        /// Может заполнять справочник контрагентов
        /// </summary>
        fill_contragent_list = 0x0006,

        /// <summary>
        /// Может просматривать список продукции
        /// </summary>
        goods_list = 0x0007,

        /// <summary>
        /// Может заполнять список продукции
        /// </summary>
        fill_goods_list = 0x0008,

        /// <summary>
        /// Может просматривать список упаковки
        /// </summary>
        packages_list = 0x0009,

        /// <summary>
        /// Видеть сертификат
        /// </summary>
        certificate_view = 0x000a,

        /// <summary>
        /// Может создавать сертификат
        /// </summary>
        certificate_create = 0x000b,

        /// <summary>
        /// Может редактировать сертификат
        /// </summary>
        certificate_update = 0x000c,

        /// <summary>
        /// Может удалять сертификат
        /// </summary>
        certificate_delete = 0x000d,

        /// <summary>
        /// Может печатать сертификаты и рапорты
        /// </summary>
        certificate_print = 0x000e,

        /// <summary>
        /// Доступен ли раздел управления пользователями
        /// </summary>
        admin_users = 0x000f,

        /// <summary>
        /// Доступен ли раздел управления АРМом
        /// </summary>
        admin_settings = 0x0010,

        /// <summary>
        /// Доступен ли раздел синхронизация АРМа
        /// </summary>
        admin_sync = 0x0011,

        /// <summary>
        /// Доступен ли раздел статистики АРМа
        /// </summary>
        admin_statistics = 0x0012,

        /// <summary>
        /// Доступна ли настройка колонок у форм справочников
        /// </summary>
        admin_columns_settings = 0x0013,

        /// <summary>
        /// Доступен ли раздел сертификатов
        /// </summary>
        frm_certificates = 0x0014,

        /// <summary>
        /// Доступен ли раздел поиска
        /// </summary>
        frm_search = 0x0015,
        
    }
}
