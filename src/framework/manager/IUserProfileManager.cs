using System.Collections.Generic;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// Manages user profiles. Settings are loaded and saved through their own calls, separately
    /// from the profile record. GetUserListByArm returns the users of one ARM, ordered by name.
    /// IsHasRole tests membership in a UserRoleTitle. Clear takes no user argument, so its scope is
    /// not limited to a single profile.
    /// </summary>
    public interface IUserProfileManager : IModelManager<UserProfile>
    {
        /// <summary>
        /// Загружает пользовательские настройки для указанного пользователя.
        /// </summary>
        /// <param name="user">Пользователь</param>
        void LoadUserSettings(UserProfile user);

        /// <summary>
        /// Сохраняет пользовательские настройки на стороне БД
        /// </summary>
        /// <param name="user">Пользователь</param>
        void SaveUserSettings(UserProfile user);

        /// <summary>
        /// Возвращает список моделей пользователей АРМ
        /// по их идентификатору и отсортированному по имени.
        /// </summary>
        /// <param name="arm">АРМ</param>
        /// <returns>Список пользователей, работающих на АРМ</returns>
        IList<UserProfile> GetUserListByArm(Arm arm);

        /// <summary>
        /// Проверяет принадлежит ли пользователь к указанной роли
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="role">Роль пользователя</param>
        /// <returns>Принадлежит ли пользователь к роли</returns>
        bool IsHasRole(UserProfile user, util.enumeration.UserRoleTitle role);

        /// <summary>
        /// Очищает все настройки для пользователя в БД.
        /// </summary>
        void Clear();
    }
}
