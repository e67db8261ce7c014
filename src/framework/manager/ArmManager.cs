/*
 * Singleton manager for Arm rows. It looks an Arm up by the Belmevel Idx and its own Idx, takes
 * the first Arm as the current workstation, deletes all Arms in one transaction, and loads or
 * saves settings. Version lookups are delegated to ArmFileVersionManager.Instance.
 */
using System;
using System.Linq;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public class ArmManager : OrmModelManager<Arm>, IArmManager
    {
        public static ArmManager Instance
        {
            get
            {
                return Nested.ArmManager;
            }
        }

        private class Nested
        {
            internal static readonly ArmManager ArmManager = new ArmManager();
        }

        public override Type getModelClass()
        {
            return typeof(Arm);
        }

        public Arm GetArmByBelmevelNrArmNr(int belmevelNr, int armNr)
        {
            try
            {
                // Matches on the related Belmevel's Idx and the Arm's own Idx; the session is
                // closed in finally.
                return SessionManager.GetSession()
                    .CreateQuery("FROM Arm AS arm WHERE arm.Belmevel.Idx = :belmevelNr AND arm.Idx = :armNr")
                    .SetParameter("belmevelNr", belmevelNr)
                    .SetParameter("armNr", armNr)
                    .UniqueResult<Arm>();
            }
            finally
            {
                SessionManager.CloseSession();
            }
        }

        public Arm GetArm()
        {
            // Takes the first row of the inherited unfiltered list, or null when the list is
            // empty.
            return getList().RetList.FirstOrDefault();
        }

        public ArmFileVersion GetArmFileVersion(Arm arm, string fileName)
        {
            return ArmFileVersionManager.Instance.GetArmFileVersion(arm, fileName);
        }

        public void Clear()
        {
            try
            {
                // Opens the session before the transaction begins; the HQL delete removes every
                // Arm row, and Flush pushes it before commit.
                SessionManager.GetSession();
                SessionManager.BeginTransaction();
                SessionManager.GetSession().Delete("from Arm");
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                SessionManager.CloseSession();
            }
            catch (Exception e)
            {
                // On any failure the transaction is rolled back and the error is wrapped with the
                // code error_arm_clear.
                SessionManager.RollbackTransaction();
                throw new AppException("error_arm_clear", e);
            }
        }

        public void LoadArmSettings(Arm arm)
        {
            if (arm != null && arm.ArmIcod != null)
            {
                // Fills only the transient IcodInfo; nothing is written to the database.
                new ArmIcodManager().SetIcodInfo(arm.ArmIcod);
            }
        }

        public void SaveArmSettings(Arm arm)
        {
            // Saving is a plain update of the Arm.
            updateModel(arm);
        }
    }
}
