using System;
using JalvaTor.Framework.util.xml.PojoClasses;

namespace JalvaTor.Framework.exception
{
    /// <summary>
    /// Ошибка синхронизации с ЦОДом
    /// </summary>
    public class AppSyncException : AppException
    {
        /// <summary>
        /// Сообщение об ошибке, полученное от сервера
        /// </summary>
        public ErrorMsg ErrorMsg { get; private set; }

        public AppSyncException(string message) : base(message)
        {
        }

        public AppSyncException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public AppSyncException(string message, ErrorMsg errorMsg) : base(message)
        {
            ErrorMsg = errorMsg;
        }
    }
}
