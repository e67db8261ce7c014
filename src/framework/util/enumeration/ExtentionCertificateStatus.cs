/*
 * Reads attributes placed on enum members through reflection. CertificateTypeAttribute picks the
 * CertificateStatus values for a certificate type, DescriptionAttribute gives display text and
 * ColorAttribute gives a colour. The int overload of GetDescription goes through GetStatusByValue,
 * so a number with no matching member falls back to Unknown instead of failing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using JalvaTor.Framework.util.attribute;

namespace JalvaTor.Framework.util.enumeration
{
    public static class ExtentionCertificateStatus
    {
        /// <summary>
        /// A status is kept when its attribute's flags contain every bit of certificateType.
        /// Attribute value 3 with query 1 gives 3 &amp; 1 = 1, so it is kept; with query 4 it gives
        /// 0, so it is dropped. A query of 0 keeps every status that has the attribute, and
        /// statuses without it are never returned.
        /// </summary>
        public static IList<CertificateStatus> GetValuesByCertificateType(CertificateType certificateType) {
              IList<CertificateStatus> tmpList = new List<CertificateStatus>();
              foreach (CertificateStatus value in Enum.GetValues(typeof(CertificateStatus)))
                    {
                        FieldInfo valueInfo = value.GetType().GetField(value.ToString());
                        CertificateTypeAttribute tmpCertificateType = (CertificateTypeAttribute)Attribute.GetCustomAttribute(valueInfo, typeof(CertificateTypeAttribute));
                        if (tmpCertificateType != null)
                        {
                            if ((tmpCertificateType.certificateType & certificateType) == certificateType) 
                                tmpList.Add(value);
                        }
                    }
            return tmpList;
        }
        
        public static String GetDescription(this Enum currentEnum)
         {
             String tmpDescription = String.Empty;
             DescriptionAttribute tmpDescriptionAttribute;
             // For a value with no named field, such as an undefined number or a flag combination,
             // GetField returns null and GetCustomAttribute then throws ArgumentNullException.
             FieldInfo tmpFieldInfo = currentEnum.GetType().GetField(currentEnum.ToString());
             tmpDescriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(tmpFieldInfo, typeof(DescriptionAttribute));
             
             if (tmpDescriptionAttribute != null) tmpDescription = tmpDescriptionAttribute.Description;
             else tmpDescription = currentEnum.ToString();
             return tmpDescription;
         }

         public static String GetDescription(int value)
         {
             CertificateStatus tmpCertificateStatus = GetStatusByValue(value);
             String tmpDescription = String.Empty;
             DescriptionAttribute tmpDescriptionAttribute;
             FieldInfo tmpFieldInfo = tmpCertificateStatus.GetType().GetField(tmpCertificateStatus.ToString());
             tmpDescriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(tmpFieldInfo, typeof(DescriptionAttribute));

             if (tmpDescriptionAttribute != null) tmpDescription = tmpDescriptionAttribute.Description;
             else tmpDescription = tmpCertificateStatus.ToString();
             return tmpDescription;
         }
         
         public static Color GetColor(this Enum currentEnum){
             Color currentColor = Color.White;
             ColorAttribute colorAttribute;
             FieldInfo fi = currentEnum.GetType().GetField(currentEnum.ToString());
             colorAttribute = (ColorAttribute)Attribute.GetCustomAttribute(fi, typeof(ColorAttribute));
             // The three-argument FromArgb gives a fully opaque colour. Members without the
             // attribute stay white.
             if (colorAttribute != null) currentColor = Color.FromArgb(colorAttribute.red, colorAttribute.green, colorAttribute.blue);
             return currentColor;
         }

        public static CertificateStatus GetStatusByValue(int value)
        {
            
                    // Linear scan. If two members share the value, the first one Enum.GetValues
                    // yields wins.
                    foreach (CertificateStatus status in Enum.GetValues(typeof(CertificateStatus)))
                    {
                        if ((int)status == value)
                            return status;
                    }
               
            return CertificateStatus.Unknown;
        }
    }
}
