/*
 * XML parse failure that derives from AppException; the inner-only constructor goes through the
 * base one and reuses the inner exception's message.
 */
using System;

namespace JalvaTor.Framework.exception
{
    /// <summary>
    /// Ошибка разбора xml
    /// </summary>
    public class AppParseException : AppException
    {
        public AppParseException(string message) : base(message)
        {
        }

        public AppParseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public AppParseException(Exception innerException) : base(innerException)
        {
        }
    }
}
