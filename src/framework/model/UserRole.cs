namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Роль пользователя. Идентификатор равен значению UserRoleTitle
    /// </summary>
    public class UserRole : AbstractModel
    {
        /// <summary>
        /// Привилегии роли (имена FunctionalPermission через MultiStringSimple)
        /// </summary>
        public virtual string Permissions { get; set; }
    }
}
