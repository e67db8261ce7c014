/*
 * Singleton manager for ArmIcod rows that also checks and reads icod data. ValidateNewIcod
 * verifies a new icod's signature before parsing it against icod.xsd. SetIcodInfo fills the
 * transient IcodInfo of a stored icod the same way, and CheckKeyExpiration then reads the key
 * expiration from that info.
 */
using System;
using IcodSignature;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.xml;
using JalvaTor.Framework.util.xml.PojoClasses;

namespace JalvaTor.Framework.manager
{
    public class ArmIcodManager : OrmModelManager<ArmIcod>, IArmIcodManager
    {
        public static ArmIcodManager Instance
        {
            get
            {
                return Nested.ArmIcodManager;
            }
        }

        private class Nested
        {
            internal static readonly ArmIcodManager ArmIcodManager = new ArmIcodManager();
        }

        public override Type getModelClass()
        {
            return typeof(ArmIcod);
        }

        public void SetIcodInfo(ArmIcod armIcod)
        {
            if (armIcod != null && armIcod.Icod != null)
            {
                // Skipped when either the ArmIcod or its bytes are null, which leaves IcodInfo
                // unchanged.
                armIcod.IcodInfo = XmlParser.Instance.ParseIcod(armIcod.Icod, "icod.xsd");
            }
        }

        public IcodInfo ValidateNewIcod(byte[] data)
        {
            // Parsing happens only after the signature check passes; a failed check throws
            // ERR_VALIDATE_ICOD.
            if (!IcodSignatureVerifier.Verify(data))
                throw new AppException(AppExceptionConstants.ERR_VALIDATE_ICOD);

            return XmlParser.Instance.ParseIcod(data, "icod.xsd");
        }

        public bool CheckKeyExpiration(ArmIcod icod)
        {
            if (icod == null || icod.IcodInfo == null) return false;
            // The key counts as valid through its whole expiry day: an expiry date of the 10th
            // compares against 23:59:59.9999999 on the 10th, so it is still valid at noon that day
            // but not on the 11th. A missing icod or IcodInfo counts as expired.
            return DateUtil.EndOfDay(icod.IcodInfo.keyExpiration).CompareTo(DateTime.Now) >= 0;
        }
    }
}
