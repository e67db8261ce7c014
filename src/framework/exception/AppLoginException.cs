/*
 * Login failure that derives from AppException, so a catch of AppException, as in Program, also
 * catches it.
 */
using System;

namespace JalvaTor.Framework.exception
{
    /// <summary>
    /// Ошибка входа пользователя
    /// </summary>
    public class AppLoginException : AppException
    {
        public AppLoginException(string message) : base(message)
        {
        }

        public AppLoginException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
