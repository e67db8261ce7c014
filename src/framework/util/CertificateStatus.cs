using JalvaTor.Framework.util.attribute;
using System.ComponentModel;

namespace JalvaTor.Framework.util.enumeration
{
    /// <summary>
    /// Статусы сертификата
    /// </summary>
    public enum CertificateStatus
    {
        /// <summary>
        /// Неизвестный статус (или любой для формы GeneralForm)
        /// </summary>
        [Description("lable_certificate_status_unknown")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        Unknown = 0,

        /// <summary>
        /// Бланк издан (сертификат СТ1)
        /// </summary>
        [Description("lable_certificate_status_preissued")]
        [CertificateType(certificateType = CertificateType.GZCT1)]
        [Color(red = 0xff, green = 0xff, blue = 0xff)]
        Preissued = 6,

        /// <summary>
        /// Бланк выдан
        /// </summary>
        [Description("lable_certificate_status_issued")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        [Color(red = 0xff, green = 0xc0, blue = 0xcb)]
        Issued = 7,

        /// <summary>
        /// Бланк испорчен
        /// </summary>
        [Description("lable_certificate_status_corrupt")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        [Color(red = 0xff, green = 0xff, blue = 0x00)]
        Corrupt = 8,

        /// <summary>
        /// Бланк аннулирован
        /// </summary>
        [Description("lable_certificate_status_canceled")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        [Color(red = 0xff, green = 0x00, blue = 0xff)]
        Canceled = 9,

        /// <summary>
        /// Дубликат сертификата
        /// </summary>
        [Description("lable_certificate_status_duplicate")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        [Color(red = 0x00, green = 0xff, blue = 0xff)]
        Duplicate = 10,

        /// <summary>
        /// Бланк выдан возвратом
        /// </summary>
        [Description("lable_certificate_status_issuedreturn")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        [Color(red = 0xff, green = 0xff, blue = 0xe0)]
        IssuedReturn = 11,

        /// <summary>
        /// Проект
        /// </summary>
        [Description("lable_certificate_status_project")]
        [CertificateType(certificateType = CertificateType.GeneralForm)]
        [Color(red = 0xc8, green = 0xff, blue = 0xc8)]
        Project = 12,

    }
}
