/*
 * Error codes passed as AppException messages, such as ERR_VALIDATE_ICOD from
 * ArmIcodManager.ValidateNewIcod; ArmManager and BelmevelManager pass their clear-failure codes as
 * literals instead.
 */
namespace JalvaTor.Framework.exception
{
    /// <summary>
    /// Коды ошибок приложения
    /// </summary>
    public static class AppExceptionConstants
    {
        public const string ERR_CANT_FIND_ARM = "error_cant_find_arm";
        public const string ERR_GETUSER = "error_getuser";
        public const string ERR_GETUSERS_BYARM = "error_getusers_byarm";
        public const string ERR_LOADING_USERSETTINGS = "error_loading_usersettings";
        public const string ERR_SAVE_USERSETTINGS = "error_save_usersettings";
        public const string ERR_USERPROFILE_CLEAR = "error_userprofile_clear";
        public const string ERR_VALIDATE_ICOD = "error_validate_icod";
    }
}
