/*
 * Singleton manager for ArmSyncInfo rows, which record each sync of an Arm. The two-argument
 * createModel builds and stores a new record that carries the last change id forward from the
 * previous one. GetLastArmSyncInfo returns the newest record for an Arm.
 */
using System;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public class ArmSyncInfoManager : OrmModelManager<ArmSyncInfo>, IArmSyncInfoManager
    {
        public static ArmSyncInfoManager Instance
        {
            get
            {
                return Nested.ArmSyncInfoManager;
            }
        }

        private class Nested
        {
            internal static readonly ArmSyncInfoManager ArmSyncInfoManager = new ArmSyncInfoManager();
        }

        public override Type getModelClass()
        {
            return typeof(ArmSyncInfo);
        }

        /// <summary>
        /// Version comes from the Arm, the date is now, and LastChangeId comes from the previous
        /// info (0 when it is null); SyncType keeps its default of 0.
        /// </summary>
        public ArmSyncInfo createModel(Arm arm, ArmSyncInfo armSyncInfo)
        {
            var newArmSyncInfo = new ArmSyncInfo();
            newArmSyncInfo.Arm = arm;
            newArmSyncInfo.FullSoftwareVersion = arm.ArmFullVersion;
            newArmSyncInfo.LastChangeId = armSyncInfo == null ? 0 : armSyncInfo.LastChangeId;
            newArmSyncInfo.SyncDate = DateTime.Now;
            return createModel(newArmSyncInfo);
        }

        public ArmSyncInfo GetLastArmSyncInfo(Arm arm)
        {
            try
            {
                // Newest by SyncDate, with ties broken by the higher Id. SetMaxResults(1) keeps
                // UniqueResult to one row, and it returns null when the Arm has no records.
                return SessionManager.GetSession()
                    .CreateQuery("FROM ArmSyncInfo AS info WHERE info.Arm = :arm ORDER BY info.SyncDate DESC, info.Id DESC")
                    .SetParameter("arm", arm)
                    .SetMaxResults(1)
                    .UniqueResult<ArmSyncInfo>();
            }
            finally
            {
                SessionManager.CloseSession();
            }
        }
    }
}
