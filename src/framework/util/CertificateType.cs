using System;
using JalvaTor.Framework.util.attribute;

namespace JalvaTor.Framework.util.enumeration
{
    /// <summary>
    /// Тип сертификата
    /// </summary>
    [Flags]
    public enum CertificateType
    {
        /// <summary>
        /// Неизвестный тип
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Справка по форме СТ-1
        /// </summary>
        [SyncCertificateType(syncCertificateType = "CT1")]
        CT1 = 1,

        /// <summary>
        /// Сертификат по форме А
        /// </summary>
        [SyncCertificateType(syncCertificateType = "FA")]
        FormA = 2,

        /// <summary>
        /// Справка установленного образца СПС
        /// </summary>
        [SyncCertificateType(syncCertificateType = "TTS")]
        TTS = 3,

        /// <summary>
        /// Справка о стране происхождения товара для СРФ
        /// </summary>
        [SyncCertificateType(syncCertificateType = "TTS")]
        TTSRF = 4,

        /// <summary>
        /// Справка СТ-1 для ЗГС
        /// </summary>
        [SyncCertificateType(syncCertificateType = "GZCT1")]
        GZCT1 = 5,

        /// <summary>
        /// Справка об экспортируемом товаре
        /// </summary>
        [SyncCertificateType(syncCertificateType = "GZEXP")]
        GZEXP = 6,

        /// <summary>
        /// Справка о стране происхождения товара в СНГ ГОСТ33006-2014
        /// </summary>
        [SyncCertificateType(syncCertificateType = "GOTTS")]
        GOTTS = 7,

        /// <summary>
        /// Сертификат проверки качества импортных товаров
        /// </summary>
        [SyncCertificateType(syncCertificateType = "IIT")]
        IIT = 8,

        /// <summary>
        /// Справка ST-1 для Узбекистана
        /// </summary>
        [SyncCertificateType(syncCertificateType = "ST1UZ")]
        ST1UZ = 9,

        /// <summary>
        /// Евразийский сертификат о происхождении товара
        /// </summary>
        [SyncCertificateType(syncCertificateType = "EAV")]
        EAV = 10,

        /// <summary>
        /// Заключение об анализе качества партии импортного зерна
        /// </summary>
        [SyncCertificateType(syncCertificateType = "GRAIN")]
        GRAIN = 11,

        /// <summary>
        /// Карнет АТА на товары
        /// </summary>
        [SyncCertificateType(syncCertificateType = "CARNET")]
        CARNET = 12,

        /// <summary>
        /// Заявка на оформление карнета для стран "Ярмарочный купон"
        /// </summary>
        [SyncCertificateType(syncCertificateType = "YRACT")]
        YRACT = 13,

        /// <summary>
        /// Справка о происхождении товара СТ-3 (СНГ)
        /// </summary>
        [SyncCertificateType(syncCertificateType = "CT3")]
        CT3 = 14,

        /// <summary>
        /// Свободная печатная форма
        /// </summary>
        [SyncCertificateType(syncCertificateType = "GeneralForm")]
        GeneralForm = 15
    }
}
