/*
 * Logs a user in for a given Arm, or registers a new user with the admin role, then applies the
 * Arm's key expiration to that user's permissions and stores the user as current. It is a single
 * instance reached through Instance. Two events report key state: IcodExpiredFull when the key has
 * expired and access is limited, and IcodBeforeExpired with the days remaining when expiry is
 * near. Both fire inside Authenticate, so handlers must be attached before it is called.
 */
namespace JalvaTor.Framework.security
{
    using System;

    using JalvaTor.Framework.events;
    using JalvaTor.Framework.exception;
    using JalvaTor.Framework.manager;
    using JalvaTor.Framework.model;
    using JalvaTor.Framework.service;
    using JalvaTor.Framework.util;

    public class Authenticator
    {
        private class Nested
        {
            /// <summary>
            /// The nested class defers creating the single instance until Instance is first read,
            /// and static initialization creates it once.
            /// </summary>
            internal static readonly Authenticator Authenticator = new Authenticator();
        }

        public delegate void IcodBeforeExpiredEventHandler(object sender, AuthenticatorEventArgs e);

        public delegate void IcodExpiredFullEventHandler(object sender, EventArgs e);

        private IcodExpiredFullEventHandler IcodExpiredFullDelegate;
        public event IcodExpiredFullEventHandler IcodExpiredFull
        {
            add
            {
                IcodExpiredFullDelegate += value;
            }
            remove
            {
                IcodExpiredFullDelegate -= value;
            }
        }

        public virtual void OnIcodExpiredFull()
        {
            if (IcodExpiredFullDelegate != null) { IcodExpiredFullDelegate(this, new EventArgs()); }
        }

        private IcodBeforeExpiredEventHandler IcodBeforeExpiredDelegate;
        public event IcodBeforeExpiredEventHandler IcodBeforeExpired
        {
            add
            {
                IcodBeforeExpiredDelegate += value;
            }
            remove
            {
                IcodBeforeExpiredDelegate -= value;
            }
        }

        public virtual void OnIcodBeforeExpired(int days)
        {
            if (IcodBeforeExpiredDelegate != null) { IcodBeforeExpiredDelegate(this, new AuthenticatorEventArgs(days)); }
        }


        public static Authenticator Instance
        {
            get
            {
                return Nested.Authenticator;
            }
        }
       
        public void Authenticate(string login, string password, Arm arm, bool isAddNewUser)
        {
            UserProfile u = null;
            
            // An empty or whitespace-only login is rejected before any manager is created.
            if (string.IsNullOrEmpty(login.Trim())) { throw new AppLoginException("error_login_isempty"); }
            ILoginUserManager loginMgr = new LoginUserManager();
            IUserProfileManager userMgr = new UserProfileManager();
            // New-user path: refuses a login that already exists for this Arm, gives the new
            // profile the admin role, then persists it; any AppException here is rewrapped as a
            // failed admin-user addition.
            if (isAddNewUser)
            {
                try
                {
                    //Проверка на существование юзера
                    bool userExists = loginMgr.isUserExists(login, arm);

                    if (userExists) { throw new AppLoginException("error_user_already_exists"); }

                    u = new UserProfile(login, password, arm);
                    loginMgr.AssignAdminRole(u);
                    u = userMgr.createModel(u);
                }
                catch (AppException e)
                {
                    throw new AppLoginException("error_add_adminuser_failed", e);
                }
            }
            else
            {
                try
                {
                    // A null password is passed on as an empty string.
                    u = loginMgr.GetUser(login, password == null ? "" : password, arm);
                }
                catch (AppException e)
                {
                    throw new AppLoginException("error_authorization_failed", e);
                }
            }
            // Both paths meet here, so a lookup that returns no user is reported the same way as a
            // failed authorization.
            if (u == null) { throw new AppLoginException("error_authorization_failed"); }

            // The profile is saved again, and its settings are then loaded from the updated
            // record.
            u = userMgr.updateModel(u);
            userMgr.LoadUserSettings(u); //энаблим локаль юзера

            IArmIcodManager icodMgr = new ArmIcodManager();
            ILoginUserManager lumgr = new LoginUserManager();

            // An expired key limits the user's access instead of applying role permissions, but
            // the login still completes.
            bool isAccessAccepted = icodMgr.CheckKeyExpiration(arm.ArmIcod);
            //если срок действия АРМ ключа истек  -  ограничить доступ
            if (!isAccessAccepted)
            {
                lumgr.LimitAccess(u);
                OnIcodExpiredFull();
            }
            else
            {
                lumgr.InitPermissionsByRole(u);
                DateTime Dt = DateTime.Now;
                // When DateUtil judges the expiration to be ahead of now within its window,
                // listeners get the whole days left; TimeSpan.Days truncates, so 9 days 20 hours
                // ahead reports 9.
                if (DateUtil.Date1GTDate2WithinMonth(arm.ArmIcod.IcodInfo.keyExpiration, Dt))
                {
                    OnIcodBeforeExpired((arm.ArmIcod.IcodInfo.keyExpiration - Dt).Days);
                }
            }

            // Reached only when nothing above has thrown, so a failed login leaves the current
            // user as it was.
            GlobalContextService.SetCurrentUser(u);
        }

    }
}
