using System;

namespace JalvaTor.Framework.events
{
    public class AuthenticatorEventArgs : EventArgs
    {
        /// <summary>
        /// Количество дней до окончания срока действия ключа защиты
        /// </summary>
        public int Days { get; private set; }

        public AuthenticatorEventArgs(int days)
        {
            Days = days;
        }
    }
}
