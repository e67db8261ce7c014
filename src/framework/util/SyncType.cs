namespace JalvaTor.Framework.util.enumeration
{
    /// <summary>
    /// Chooses between online sync with the data centre and offline ARM auto-registration.
    /// </summary>
    public enum SyncType
    {
        /// <summary>
        /// Выполнение синхронизации с ЦОДом
        /// </summary>
        InternetSync,

        /// <summary>
        /// Выполнение авторегистрации АРМ
        /// </summary>
        OfflineSync,
    }
}
