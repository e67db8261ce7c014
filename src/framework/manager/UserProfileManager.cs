/*
 * Stores and loads UserProfile records through the ORM base class, and exposes one shared
 * instance. User settings live on the profile as a byte array. LoadUserSettings turns that array
 * into a UserSettings object with BinaryFormatter, and SaveUserSettings serializes the object back
 * and persists the profile through updateModel. Profiles can also be listed by Arm through the
 * base class's expression-based getList, and the whole table can be deleted in one transaction.
 * Each failure is rethrown as AppException with a code for that operation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.settings;
using System.Runtime.Serialization.Formatters.Binary;
using Expression = JalvaTor.Framework.util.Expression;

namespace JalvaTor.Framework.manager
{
    public class UserProfileManager : OrmModelManager<UserProfile>, IUserProfileManager
    {
        /// <summary>
        /// Returns the one instance held in the nested class's static readonly field, which the
        /// runtime initializes once, so every caller shares it.
        /// </summary>
        public static UserProfileManager Instance {
            get {
                return Nested.UserProfileManager;
            }
        }

        private class Nested
        {
            internal static readonly UserProfileManager UserProfileManager = new UserProfileManager();
        }

        /// <summary>
        /// Tells the base manager which mapped type its queries and updates work on.
        /// </summary>
        public override Type getModelClass()
        {
            return typeof(UserProfile);
        }


       
        public void LoadUserSettings(UserProfile user)
        {
            // A null or zero-length array gives a fresh default UserSettings instead of a
            // deserialization error, so a profile that never saved settings still loads.
            if (user.SettingsString == null || user.SettingsString.Length == 0)
            {
                user.UserSettings = new UserSettings();
            }
            else
            {
                MemoryStream stream = new MemoryStream(user.SettingsString);
                stream.Position = 0;
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Any deserialization failure, including a cast to the wrong type, becomes
                    // ERR_LOADING_USERSETTINGS with the original as inner exception.
                    user.UserSettings = (UserSettings)formatter.Deserialize(stream);
                }
                catch (Exception e)
                {
                    throw new AppException(AppExceptionConstants.ERR_LOADING_USERSETTINGS, e);
                }
            }
        }

        public void SaveUserSettings(UserProfile user)
        {
            // If settings were never loaded or were cleared, nothing is written and the stored
            // bytes stay as they were.
            if (user.UserSettings == null) return;
            MemoryStream stream = new MemoryStream();
            try
            {
                stream.Position = 0;
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, user.UserSettings);
                // ToArray copies everything written to the stream, whatever the current Position.
                user.SettingsString = stream.ToArray();
                updateModel(user);
            }
            catch (AppException ae) { throw ae; }
            catch (Exception e)
            {
                throw new AppException(AppExceptionConstants.ERR_SAVE_USERSETTINGS, e);
            }
            finally
            {
                stream.Close();
            }
        }

        public IList<UserProfile> GetUserListByArm(Arm arm)
        {

            ICollection<Expression> list = new List<Expression>();
            // Builds a single equality condition on the Arm property with the given arm as value;
            // getList receives only this list, and its RetList is returned as is.
            list.Add(new Expression(Condition.EQ, "Arm", false, false, null, arm));

            IList<UserProfile> users = getList(null, list, null).RetList;

            return users;
        }

        public bool IsHasRole(UserProfile user, UserRoleTitle role)
        {
            // True only when the user has a role title and it equals role; a user with no title
            // gives false.
            if (user.GetUserRoleTitle.HasValue && user.GetUserRoleTitle.Equals(role))
                return true;
            else
                return false;
        }



       

        /// <summary>
        /// Deletes every UserProfile with an HQL delete string, flushes so the deletes run before
        /// commit, then commits and closes the session.
        /// </summary>
        public void Clear()
        {
            try
            {
                SessionManager.GetSession();
                SessionManager.BeginTransaction();
                SessionManager.GetSession().Delete("from UserProfile");
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                SessionManager.CloseSession();
                
            }
            catch (System.Exception e)
            {
                // Undoes the partial delete before the failure is rethrown as
                // ERR_USERPROFILE_CLEAR.
                SessionManager.RollbackTransaction();
                throw new AppException(AppExceptionConstants.ERR_USERPROFILE_CLEAR, e);
            }
        }
    }
}
