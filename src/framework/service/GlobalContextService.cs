/*
 * Holds application-wide objects, such as the session manager OrmModelManager uses, in one static
 * Hashtable shared by every thread. This differs from the per-context session in
 * NHibernateSessionManager. Each typed getter and setter pair uses a fixed string key. SetValue
 * and GetValue reach the same table, so storing another type under one of those keys makes the
 * matching typed getter throw InvalidCastException.
 */
using System;
using System.Linq;
using System.Collections;
using JalvaTor.Framework.util;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using System.Reflection;

namespace JalvaTor.Framework.service
{
    public static class GlobalContextService {
        private static Hashtable ContextVar = new Hashtable();

        /// <summary>
        /// Returns null until SetCurrentArm has run, because the Hashtable indexer yields null for
        /// a missing key.
        /// </summary>
        public static Arm GetCurrentArm()
        {
            return (Arm)ContextVar["BelmevelCertificate.CurrentArm"];
        }

        public static void SetCurrentArm(Arm arm)
        {

            ContextVar["BelmevelCertificate.CurrentArm"] = arm;
        }

        public static UserProfile GetCurrentUser()
        {
            return (UserProfile)ContextVar["BelmevelCertificate.CurrentUser"];
        }

        public static void SetCurrentUser(UserProfile user)
        {
            ContextVar["BelmevelCertificate.CurrentUser"] = user;
        }

        public static String GetAliasLdb()
        {
            return (String)ContextVar["BelmevelCertificate.CurrentAlias"];

        }

        public static void SetAliasLdb(String alias)
        {
            ContextVar["BelmevelCertificate.CurrentAlias"] = alias;
        }

        public static String GetDBMSExePath()
        {
            return (String)ContextVar["BelmevelCertificate.DBMSExePath"];

        }

        public static void SetDBMSExePath(String DBMSExePath)
        {
            ContextVar["BelmevelCertificate.DBMSExePath"] = DBMSExePath;
        }

        public static String GetAssemblyName()
        {
            return (String)ContextVar["BelmevelCertificate.CurrentAssemblyName"];
        }

        public static void SetAssemblyName(String assemblyName)
        {
            ContextVar["BelmevelCertificate.CurrentAssemblyName"] = assemblyName;
        }

        /// <summary>
        /// OrmModelManager reads this on every call, so it gets null there until the setter has
        /// run.
        /// </summary>
        public static NHibernateSessionManager GetNHibernateSessionManager()
        {
            return (NHibernateSessionManager)ContextVar["BelmevelCertificate.NHibernateSessionManager"];
        }

        /// <summary>
        /// Stores the reference itself, so later reads see this same manager and its session
        /// factory once initialised.
        /// </summary>
        public static void SetNHibernateSessionManager(NHibernateSessionManager sessionManager)
        {
            ContextVar["BelmevelCertificate.NHibernateSessionManager"] = sessionManager;
        }

        public static void SetAssembly(Assembly assembly)
        {
            ContextVar["BelmevelCertificate.CurrentAssembly"] = assembly;
        }

        public static Assembly GetAssembly()
        {
            return (Assembly)ContextVar["BelmevelCertificate.CurrentAssembly"];
        }

        public static IGlobalResourceManager GetGlobalResourseManager()
        {
            return (IGlobalResourceManager)ContextVar["BelmevelCertificate.GlobalResourseManager"];
        }

        public static void SetGlobalResourseManager(IGlobalResourceManager globalResourseManager)
        {
            ContextVar["BelmevelCertificate.GlobalResourseManager"] = globalResourseManager;
        }

        /// <summary>
        /// Adds or overwrites. Any key string works, including the ones the typed accessors use.
        /// </summary>
        public static void SetValue(String key, object value)
        {
            ContextVar[key] = value;
        }

        /// <summary>
        /// Returns null for a missing key, the same result the bare indexer would give. A stored
        /// null also comes back as null.
        /// </summary>
        public static object GetValue(String key)
        {
            if (!ContextVar.Contains(key))
            {
                return null;
            }
            return ContextVar[key];

        }
    }
    

}
