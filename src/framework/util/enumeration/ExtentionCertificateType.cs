/*
 * Looks up the sync name of a CertificateType value by reflection, reading the
 * SyncCertificateTypeAttribute placed on that value's enum field.
 */
using System;
using System.Reflection;
using JalvaTor.Framework.util.attribute;

namespace JalvaTor.Framework.util.enumeration
{
    public static class ExtentionCertificateType
    {
        /// <summary>
        /// Название типа сертификата для синхронизации с ЦОДом
        /// </summary>
        public static string GetType4Sync(CertificateType certificateType)
        {
            // ToString yields a member name only for a value with a named member; otherwise
            // GetField finds nothing and the method returns null.
            FieldInfo field = typeof(CertificateType).GetField(certificateType.ToString());
            SyncCertificateTypeAttribute attribute = field == null ? null
                : (SyncCertificateTypeAttribute)Attribute.GetCustomAttribute(field, typeof(SyncCertificateTypeAttribute));
            // Null is also returned when the member carries no SyncCertificateTypeAttribute.
            return attribute == null ? null : attribute.syncCertificateType;
        }
    }
}
