namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Базовый класс хранимых моделей
    /// </summary>
    public abstract class AbstractModel
    {
        /// <summary>
        /// Идентификатор модели
        /// </summary>
        public virtual int Id { get; set; }
    }
}
