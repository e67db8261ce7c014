/*
 * Gives access to stored UserRole records through the ORM base class, as one shared instance, with
 * getModelClass naming the mapped type the base class works on.
 */
using System;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public class UserRoleManager : OrmModelManager<UserRole>, IUserRoleManager
    {
        public static UserRoleManager Instance
        {
            get
            {
                return Nested.UserRoleManager;
            }
        }

        private class Nested
        {
            internal static readonly UserRoleManager UserRoleManager = new UserRoleManager();
        }

        public override Type getModelClass()
        {
            return typeof(UserRole);
        }
    }
}
