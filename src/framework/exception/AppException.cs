/*
 * Base exception for the application, with an error code as its message; the inner-only
 * constructor copies the inner exception's Message as its own.
 */
using System;

namespace JalvaTor.Framework.exception
{
    /// <summary>
    /// Исключение приложения. Сообщение - код ошибки ("error_...")
    /// </summary>
    public class AppException : Exception
    {
        public AppException(string message) : base(message)
        {
        }

        public AppException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public AppException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
