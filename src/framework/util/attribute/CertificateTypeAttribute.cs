using System;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.util.attribute
{
    /// <summary>
    /// Тип сертификата, к которому относится значение
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class CertificateTypeAttribute : Attribute
    {
        public CertificateType certificateType;
    }
}
