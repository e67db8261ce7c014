/*
 * Builds an NHibernate session factory from the XML configuration plus assembly or attribute
 * mappings. It then hands out one session and one transaction, both kept in the remoting
 * CallContext, so code in the same call context shares them. One InitSessionFactory overload has
 * to run before GetSession, which opens sessions from the factory it sets. Commit failures and
 * rollbacks both end in CloseSession, so they always clear the context session as well.
 */
using System;
using System.IO;
using NHibernate;
using NHibernate.Cfg;
using JalvaTor.Framework.model;
using JalvaTor.Framework.exception;

using NHibernate.Tool.hbm2ddl;

using JalvaTor.Framework.util;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
namespace JalvaTor.Framework.manager
{
    public class NHibernateSessionManager
    {
        /// <summary>
        /// Public. Changes made to it before InitSessionFactory go into the built factory, and
        /// later changes do not.
        /// </summary>
        public Configuration cfg;
        private static NHibernateSessionManager instance;
      
        private const String TRANSACTION_KEY = "CONTEXT_TRANSACTION";
        private const String SESSION_KEY = "CONTEXT_SESSION";
 
        protected ISessionFactory sessionFactory;

        //***Singleton
        public static NHibernateSessionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Returns the instance made by Nested's static initializer. The public
                    // constructor can still create further, independent managers.
                    instance = Nested.NHibernateSessionManager;
                }
                return instance;
            }
        }
        private class Nested
        {
            static Nested() { }
            internal static readonly NHibernateSessionManager NHibernateSessionManager =
                new NHibernateSessionManager();
        }
        //***********

        
        
        public NHibernateSessionManager()
        {
            // Reads the log4net settings from the application configuration. The mapping file path
            // below is relative, so it resolves against the current working directory.
            log4net.Config.XmlConfigurator.Configure();
            cfg = new Configuration();
            cfg.Configure("Data/hibernate.cfg.xml");
        }

        /// <summary>
        /// Adds the mappings embedded in this framework assembly and, when given, in
        /// additionalAssembly. It then updates the database schema without echoing the script; the
        /// parameterless overload echoes it. Any failure, including a schema update error, comes
        /// out as AppException "error_config_loading" with the cause inside.
        /// </summary>
        public virtual void InitSessionFactory(Assembly additionalAssembly)
        {
            try
            {
                cfg.AddAssembly(Assembly.GetExecutingAssembly());
                if (additionalAssembly != null)
                {
                    cfg.AddAssembly(additionalAssembly);
                }
               cfg.SetProperty("connection.autocommit", "false");
                new SchemaUpdate(cfg).Execute(false, true);
                sessionFactory = cfg.BuildSessionFactory();
            }
            catch (Exception e)
            {
                throw new AppException("error_config_loading", e);
            }

        }

        public virtual void InitSessionFactory()
        {
            try
            {
                // Generates hbm XML from the mapping attributes on this assembly's types and
                // validates it, instead of reading embedded mapping files.
                var serializer = new NHibernate.Mapping.Attributes.HbmSerializer() { Validate = true };
                using(var stream = new MemoryStream()) {
                    serializer.Serialize(stream, System.Reflection.Assembly.GetExecutingAssembly());
                    // Serialize leaves the stream at its end, so without rewinding AddInputStream
                    // would read nothing.
                    stream.Position = 0;
                    cfg.AddInputStream(stream);
                }
                cfg.SetProperty("connection.autocommit", "false");
                new SchemaUpdate(cfg).Execute(true, true);
                sessionFactory = cfg.BuildSessionFactory();
            }
            catch (Exception e)
            {
                throw new AppException("error_config_loading", e);
            }

        }

        private void InitValidator()
        {
        }



        public ISession GetSession()
        {
            ISession session = ContextSession;

            // A session closed elsewhere is replaced rather than returned, so callers never get a
            // closed session from here.
            if (session == null || !session.IsOpen)
            {
                session = sessionFactory.OpenSession();
                // With FlushMode.Never nothing is written on commit or query. Changes reach the
                // database only through explicit Flush calls, such as the one in CloseSession.
                session.FlushMode = FlushMode.Never;
                ContextSession = session;

            }

            return session;
        }

        public void CloseSession()
        {
            ISession session = ContextSession;
            
            if (session != null && session.IsOpen)
            {
                // Writes pending changes, because the session's flush mode never does so on its
                // own.
                session.Flush();
                session.Close();
            }

         
            ContextSession = null;
        }

        public void BeginTransaction()
        {
            ITransaction transaction = ContextTransaction;

            // Only the first call in a context starts a transaction. Later calls reuse it until a
            // commit or rollback clears the slot.
            if (transaction == null)
            {
                transaction = GetSession().BeginTransaction();
                ContextTransaction = transaction;
            }

        }

        public void CommitTransaction()
        {
            ITransaction transaction = ContextTransaction;
            
            try
            {
                if (HasOpenTransaction())
                {
                    transaction.Commit();
                    ContextTransaction = null;
                }
            }
            catch (HibernateException e)
            {
                // A failed commit rolls back, which also closes the context session, and the error
                // is then rethrown wrapped.
                RollbackTransaction();
                throw new AppException("error_transaction_commit", e);
            }

        }

        public bool HasOpenTransaction()
        {
            ITransaction transaction = ContextTransaction;
            return transaction != null && !transaction.WasCommitted && !transaction.WasRolledBack;
        }

        public void RollbackTransaction()
        {
            ITransaction transaction = ContextTransaction;
            try
            {
                
                if (HasOpenTransaction())
                {
                    transaction.Rollback();
                }
                // Cleared even when nothing was open, so the next BeginTransaction starts a new
                // transaction.
                ContextTransaction = null;
            }
            finally
            {
                //Как ни странно, но закрыть сессию можно и нудно и после rollback - 
                //иначе в этом же потоке будет выдаваться та же самая старая недоступная сессия.
                CloseSession();
            }
        }

        
        private ITransaction ContextTransaction
        {
            get { return (ITransaction)CallContext.GetData(TRANSACTION_KEY); }
            set { CallContext.SetData(TRANSACTION_KEY, value); }
        }

        private ISession ContextSession
        {
            get { return (ISession)CallContext.GetData(SESSION_KEY); }
            set { CallContext.SetData(SESSION_KEY, value); }
        }

        
    }

}
