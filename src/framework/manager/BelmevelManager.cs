/*
 * Singleton manager for Belmevel rows, created on first read of Instance through the nested class.
 * GetBelmevelByNr finds one Belmevel by its Idx and closes the session in finally. Clear deletes
 * every Belmevel in one transaction, rolls back on failure and rethrows as AppException with
 * error_belmevel_clear.
 */
using System;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public class BelmevelManager : OrmModelManager<Belmevel>, IBelmevelManager
    {
        public static BelmevelManager Instance
        {
            get
            {
                return Nested.BelmevelManager;
            }
        }

        private class Nested
        {
            internal static readonly BelmevelManager BelmevelManager = new BelmevelManager();
        }

        public override Type getModelClass()
        {
            return typeof(Belmevel);
        }

        public Belmevel GetBelmevelByNr(int belmevelNr)
        {
            try
            {
                // UniqueResult gives null when no Idx matches and throws when several do.
                return SessionManager.GetSession()
                    .CreateQuery("FROM Belmevel AS belmevel WHERE belmevel.Idx = :belmevelNr")
                    .SetParameter("belmevelNr", belmevelNr)
                    .UniqueResult<Belmevel>();
            }
            finally
            {
                SessionManager.CloseSession();
            }
        }

        public void Clear()
        {
            try
            {
                SessionManager.GetSession();
                SessionManager.BeginTransaction();
                // The HQL delete covers every Belmevel row; Flush sends it before the commit.
                SessionManager.GetSession().Delete("from Belmevel");
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                SessionManager.CloseSession();
            }
            catch (Exception e)
            {
                SessionManager.RollbackTransaction();
                throw new AppException("error_belmevel_clear", e);
            }
        }
    }
}
