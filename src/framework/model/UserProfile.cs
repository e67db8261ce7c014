using JalvaTor.Framework.settings;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Пользователь АРМа
    /// </summary>
    public class UserProfile : AbstractModel
    {
        public UserProfile()
        {
        }

        public UserProfile(string login, string password, Arm arm)
        {
            Login = login;
            Password = password;
            Arm = arm;
        }

        public virtual string Login { get; set; }

        public virtual string Password { get; set; }

        public virtual Arm Arm { get; set; }

        public virtual UserRole Role { get; set; }

        /// <summary>
        /// Привилегии пользователя, назначаются при входе (не хранятся)
        /// </summary>
        public virtual string Permissions { get; set; }

        /// <summary>
        /// Сериализованные пользовательские настройки
        /// </summary>
        public virtual byte[] SettingsString { get; set; }

        /// <summary>
        /// Пользовательские настройки (не хранятся)
        /// </summary>
        public virtual UserSettings UserSettings { get; set; }

        public virtual UserRoleTitle? GetUserRoleTitle
        {
            get { return Role == null ? (UserRoleTitle?)null : (UserRoleTitle)Role.Id; }
        }
    }
}
