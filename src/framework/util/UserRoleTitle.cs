namespace JalvaTor.Framework.util.enumeration
{
    /// <summary>
    /// Роли пользователей и их названия
    /// </summary>
    public enum UserRoleTitle
    {
        /// <summary>
        /// Администратор
        /// </summary>
        Administrator = 1,

        /// <summary>
        /// Пользователь
        /// </summary>
        User = 2,

        /// <summary>
        /// Пользователь с ограниченными правами
        /// </summary>
        LimittedUser = 3,
    }
}
