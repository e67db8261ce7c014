/*
 * Adds nothing to IModelManager; it only names the UserRole manager type.
 */
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    public interface IUserRoleManager : IModelManager<UserRole>
    {
    }
}
