namespace JalvaTor.Framework.action
{
    using JalvaTor.Framework.manager;
    using JalvaTor.Framework.model;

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
            UserRole userRole = userRoleMgr.findModelById(2);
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
