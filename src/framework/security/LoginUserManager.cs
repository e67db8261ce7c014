/*
 * Answers login-time questions with HQL queries on the shared NHibernate session. It finds a
 * profile by login, password and Arm, and checks whether a login, or any user, exists for an Arm.
 * It also tests whether an Arm's Icod key is still valid. Other methods set a user's permissions
 * or role from UserRole rows loaded by id. Most failures are rethrown as AppException with a code
 * for the operation.
 */
using System;
using System.Security;
using NHibernate;
using JalvaTor.Framework.model;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.security
{
    public class LoginUserManager : ILoginUserManager
    {
        public UserProfile GetUser(string login, string password, Arm arm)
        {
            try
            {
                UserProfile user = null;

                NHibernateSessionManager sessionManager = NHibernateSessionManager.Instance;

                ISession session = sessionManager.GetSession();

                //login field is unique
                IQuery query = session.CreateQuery("FROM UserProfile AS user WHERE user.Login = :login AND user.Password = :password AND user.Arm = :arm")
                    .SetParameter<string>("login", login)
                    .SetParameter<string>("password", password)
                    .SetParameter<Arm>("arm", arm);

                // Returns null when nothing matches; if several rows match, UniqueResult throws,
                // and that error is wrapped below as ERR_GETUSER.
                user = query.UniqueResult<UserProfile>();
                return user;
            }
            catch (Exception e)
            {
                throw new AppException(AppExceptionConstants.ERR_GETUSER, e);
            }
        }

        public bool isUserExists(string login, Arm arm)
        {
            try
            {
                NHibernateSessionManager sessionManager = NHibernateSessionManager.Instance;

                ISession session = sessionManager.GetSession();


                IQuery query = session.CreateQuery("SELECT COUNT(*) FROM UserProfile AS user WHERE user.Login = :login AND user.Arm = :arm")
                    .SetParameter<string>("login", login)
                    .SetParameter<Arm>("arm", arm);

                // Casting to long? lets a null result count as no user instead of failing the
                // cast.
                long? count = (long?)query.UniqueResult();
                return (count != null && count != 0) ? true : false;

            }
            catch (Exception e)
            {
                throw new AppException(AppExceptionConstants.ERR_GETUSER, e);
            }
        }

        /// <summary>
        /// Looks up the Arm entity first so the query can bind it as a parameter. An AppException
        /// from the lookup is wrapped again, a missing Arm gives ERR_CANT_FIND_ARM, and a failed
        /// query gives ERR_GETUSERS_BYARM.
        /// </summary>
        public bool HasUsersByArm(int armId)
        {
            IArmManager armManager = new ArmManager();
            Arm arm = null;
            try
            {
                arm = armManager.findModelById(armId);
            } catch (AppException ae)
            {
                throw new AppException(ae);
            }
            if (arm == null)
                throw new AppException(AppExceptionConstants.ERR_CANT_FIND_ARM);

            try
            {


                NHibernateSessionManager sessionManager = NHibernateSessionManager.Instance;

                ISession session = sessionManager.GetSession();


                IQuery query = session.CreateQuery("SELECT COUNT(*) FROM UserProfile AS user WHERE user.Arm = :arm")
                    .SetParameter<Arm>("arm", arm);

                long? count = (long?)query.UniqueResult();
                return (count != null && count > 0);
            }
            catch (Exception e)
            {
                throw new AppException(AppExceptionConstants.ERR_GETUSERS_BYARM, e);
            }

        }

        /// <summary>
        /// Unlike HasUsersByArm, any exception during the Arm lookup becomes ERR_VALIDATE_ICOD,
        /// without the original as inner exception.
        /// </summary>
        public bool IsValidIcodForArm(int armId)
        {
            IArmManager armManager = new ArmManager();
            Arm arm = null;
            try
            {
                arm = armManager.findModelById(armId);
            }
            catch (Exception)
            {
                throw new AppException(AppExceptionConstants.ERR_VALIDATE_ICOD);
            }
            if (arm == null)
                throw new AppException(AppExceptionConstants.ERR_CANT_FIND_ARM);

            // LoadArmSettings is called before arm.ArmIcod is read; the result is whatever
            // CheckKeyExpiration returns for that value.
            armManager.LoadArmSettings(arm);
            IArmIcodManager armIcodManager = new ArmIcodManager();
            return armIcodManager.CheckKeyExpiration(arm.ArmIcod);
        }

        public void InitPermissionsByRole(UserProfile user)
        {
            // Copies the role's Permissions reference, so user.Role must already be set.
            user.Permissions = user.Role.Permissions;
        }

        public void LimitAccess(UserProfile user)
        {
            IUserRoleManager manager = new UserRoleManager();
            // Takes the permissions of the UserRole stored with id 3 and leaves user.Role
            // unchanged.
            UserRole userRole = manager.findModelById(3);
            user.Permissions = userRole.Permissions;
        }

        public void AssignAdminRole(UserProfile user)
        {
            IUserRoleManager manager = new UserRoleManager();
            // Uses the enum's numeric value as the row id, so UserRoleTitle values must match
            // UserRole ids. Only Role changes here; InitPermissionsByRole is what copies that
            // role's permissions.
            UserRole userRole = manager.findModelById((int)UserRoleTitle.Administrator);
            user.Role = userRole;
        }

    }
}
