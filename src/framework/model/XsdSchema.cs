using JalvaTor.Framework.util;

namespace JalvaTor.Framework.model
{
    /// <summary>
    /// Xsd схема, хранимая в зашифрованном виде
    /// </summary>
    public class XsdSchema : AbstractModel
    {
        public virtual string FileName { get; set; }

        /// <summary>
        /// Зашифрованный текст схемы (AESDecryptor.Encrypt)
        /// </summary>
        public virtual byte[] FileContent { get; set; }

        public virtual int Version { get; set; }

        /// <summary>
        /// Расшифрованный текст схемы
        /// </summary>
        public virtual string DecryptedContent
        {
            get { return AESDecryptor.Decrypt(FileContent); }
        }
    }
}
