/*
 * Singleton manager for ArmFileVersion rows. Instance comes from a static field in a nested class,
 * so it is created when Instance is first read. GetArmFileVersion runs an HQL query by Arm and
 * file name and closes the session in finally, even when the query throws.
 */
using System;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public class ArmFileVersionManager : OrmModelManager<ArmFileVersion>, IArmFileVersionManager
    {
        public static ArmFileVersionManager Instance
        {
            get
            {
                return Nested.ArmFileVersionManager;
            }
        }

        private class Nested
        {
            internal static readonly ArmFileVersionManager ArmFileVersionManager = new ArmFileVersionManager();
        }

        public override Type getModelClass()
        {
            return typeof(ArmFileVersion);
        }

        public ArmFileVersion GetArmFileVersion(Arm arm, string fileName)
        {
            try
            {
                // UniqueResult gives null when no row matches and throws when more than one
                // matches.
                return SessionManager.GetSession()
                    .CreateQuery("FROM ArmFileVersion AS version WHERE version.Arm = :arm AND version.FileName = :fileName")
                    .SetParameter("arm", arm)
                    .SetParameter("fileName", fileName)
                    .UniqueResult<ArmFileVersion>();
            }
            finally
            {
                SessionManager.CloseSession();
            }
        }
    }
}
