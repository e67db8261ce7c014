using System;

namespace JalvaTor.Framework.util.attribute
{
    /// <summary>
    /// Название типа сертификата при синхронизации с ЦОДом
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SyncCertificateTypeAttribute : Attribute
    {
        public string syncCertificateType;
    }
}
