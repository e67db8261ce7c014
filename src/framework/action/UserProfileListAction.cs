/*
 * List action for user profiles, sorted by Login from construction on; new profiles start with the
 * User role, and Clear goes through a separately created UserProfileManager.
 */
namespace JalvaTor.Framework.action
{
    using JalvaTor.Framework.manager;
    using JalvaTor.Framework.model;
    using JalvaTor.Framework.util.enumeration;

    public class UserProfileListAction : AbstractModelListAction<UserProfile>
    {
        public UserProfileListAction()
        {
            setSort("Login", true, true);
        }

        public override UserProfile getNewModel()
        {
            UserProfile up = new UserProfile();
            IUserRoleManager userRoleMgr = new UserRoleManager();
            // The role id is the integer value of UserRoleTitle.User, and the role is looked up
            // again for each new model.
            UserRole userRole = userRoleMgr.findModelById((int)UserRoleTitle.User);
            up.Role = userRole;
            return up;
        }

        protected override IModelManager<UserProfile> getModelManager()
        {
            return UserProfileManager.Instance;
        }

        public void Clear()
        {
            IUserProfileManager mgr = new UserProfileManager();
            mgr.Clear();
        }
    }
}
