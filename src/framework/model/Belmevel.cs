namespace JalvaTor.Framework.model
{
    /// <summary>
    /// ТПП
    /// </summary>
    public class Belmevel : AbstractModel
    {
        /// <summary>
        /// Код ТПП
        /// </summary>
        public virtual int Idx { get; set; }

        public virtual string Title { get; set; }

        public virtual string BelmevelNr { get; set; }
    }
}
