/*
 * Persistent row linking an Arm to a file name, with an integer Version and a Clazz string.
 */
namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Версия файла справочника АРМа
    /// </summary>
    public class ArmFileVersion : AbstractModel
    {
        public virtual Arm Arm { get; set; }

        public virtual string Clazz { get; set; }

        public virtual string FileName { get; set; }

        public virtual int Version { get; set; }
    }
}
