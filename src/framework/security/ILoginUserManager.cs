using JalvaTor.Framework.model;

namespace JalvaTor.Framework.security
{
    /// <summary>
    /// Интерфейс работы с авторизацией
    /// </summary>
    public interface ILoginUserManager
    {
        /// <summary>
        /// Функция для валидации входа пользователя
        /// </summary>
        /// <param name="login">Логин</param>
        /// <param name="password">Пароль</param>
        /// <param name="arm">АРМ</param>
        /// <returns>Пользователь</returns>
        UserProfile GetUser(string login, string password, Arm arm);

        /// <summary>
        /// Проверяет, существует ли указанный пользователь
        /// </summary>
        /// <param name="login">Логин</param>
        /// <param name="arm">АРМ</param>
        /// <returns>Существует ли пользователь</returns>
        bool isUserExists(string login, Arm arm);

        /// <summary>
        /// Проверяет, существует ли хотя бы один пользователь на
        /// указанном АРМе
        /// </summary>
        /// <param name="armId">Идентификатор АРМа</param>
        /// <returns>Есть ли хоть один пользователь на указанном АРМе</returns>
        bool HasUsersByArm(int armId);

        /// <summary>
        /// Проверяет, действителен ли ключ защиты для указанного
        /// АРМа
        /// </summary>
        /// <param name="armId">АРМ</param>
        /// <returns>Действителен ли ключ защиты для АРМа</returns>
        bool IsValidIcodForArm(int armId);

        /// <summary>
        /// Инициализирует привилегии для пользователя
        /// в соответствии с его ролью
        /// </summary>
        /// <param name="user">Пользователь</param>
        void InitPermissionsByRole(UserProfile user);

        /// <summary>
        /// Инициализирует привилегии для пользователя в
        /// соответствии с его ролью пользователя с ограниченными правами
        /// </summary>
        /// <param name="user">Пользователь</param>
        void LimitAccess(UserProfile user);

        /// <summary>
        /// Назначает пользователю роль администратора
        /// </summary>
        /// <param name="user">Пользователь</param>
        void AssignAdminRole(UserProfile user);
    }
}
