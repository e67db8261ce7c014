namespace JalvaTor.Framework.util
{
    /// <summary>
    /// Интерфейс сервиса глобальных ресурсов
    /// </summary>
    public interface IGlobalResourceManager
    {
        /// <summary>
        /// Возвращает значение статического ресурса.
        /// </summary>
        /// <param name="alias">Ключ ресурса</param>
        /// <returns>Значение ресурса</returns>
        string GetString(string alias);
    }
}
