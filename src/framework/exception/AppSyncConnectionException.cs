using System;

namespace JalvaTor.Framework.exception
{
    /// <summary>
    /// Ошибка соединения с сервером ЦОДа
    /// </summary>
    public class AppSyncConnectionException : AppSyncException
    {
        public AppSyncConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
