/*
 * Console entry point that prepares the framework, loads an icod file and, when a login and
 * password are given, signs a user in on the first workstation. Order matters: the session factory
 * is built and handed to GlobalContextService, and the parser is registered, before any manager
 * runs. A refused icod is only reported. Exit codes are 2 for bad usage, 1 for a failed login and
 * 0 otherwise, including when no workstation exists.
 */
using System;
using System.IO;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.security;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util.xml;

namespace JalvaTor.Example
{
    /// <summary>
    /// The application's XML parser: the framework uses the one the application registers.
    /// </summary>
    public class AppXmlParser : AbstractXmlParser
    {
        /// <summary>
        /// Replaces the static Instance with a new AppXmlParser; Main calls it before the icod is
        /// loaded.
        /// </summary>
        public static void Register()
        {
            Instance = new AppXmlParser();
        }
    }

    /// <summary>
    /// How an application starts the library: JalvaTor.Example ICOD_FILE [LOGIN PASSWORD]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one or three arguments are accepted, so a login without a password exits
            // with 2.
            if (args.Length != 1 && args.Length != 3)
            {
                Console.WriteLine("usage: JalvaTor.Example ICOD_FILE [LOGIN PASSWORD]");
                return 2;
            }
            // the library reads Data/hibernate.cfg.xml from the working directory
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // The factory must be initialised before it is passed to GlobalContextService on the
            // next lines.
            NHibernateSessionManager sessionManager = NHibernateSessionManager.Instance;
            sessionManager.InitSessionFactory(null);
            GlobalContextService.SetNHibernateSessionManager(sessionManager);
            AppXmlParser.Register();

            try
            {
                // An AppException here is printed and the run goes on, so the login below is still
                // tried after a refused icod.
                new StarterManager().LoadIcodFromDisk(args[0]);
                Console.WriteLine("icod accepted");
            }
            catch (AppException e)
            {
                Console.WriteLine("icod refused: " + e.Message);
            }

            if (args.Length == 3)
            {
                IArmManager armManager = new ArmManager();
                // GetArm returns the first Arm in the list, or null when the table is empty.
                Arm arm = armManager.GetArm();
                if (arm == null)
                {
                    Console.WriteLine("no workstation in the database");
                    return 0;
                }
                // Fills the Arm's transient IcodInfo from its stored icod bytes before
                // authentication.
                armManager.LoadArmSettings(arm);
                try
                {
                    // firstUser is true only when no user exists yet for this Arm's Id.
                    bool firstUser = !new LoginUserManager().HasUsersByArm(arm.Id);
                    Authenticator.Instance.Authenticate(args[1], args[2], arm, firstUser);
                    UserProfile user = GlobalContextService.GetCurrentUser();
                    Console.WriteLine("user " + user.Login + ", role " + user.GetUserRoleTitle + ", permissions " + user.Permissions);
                }
                catch (AppException e)
                {
                    Console.WriteLine("login failed: " + e.Message);
                    return 1;
                }
            }
            return 0;
        }
    }
}
