using JalvaTor.Framework.model;
using JalvaTor.Framework.util.xml.PojoClasses;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// Manages ARM protection keys. Imported key data is checked with the public signature key,
    /// both for correctness and for prior use, before an IcodInfo describing the key is returned.
    /// </summary>
    public interface IArmIcodManager : IModelManager<ArmIcod>
    {
        /// <summary>
        /// Устанавливает сведения об использовании указанного ключа защиты АРМ
        /// </summary>
        /// <param name="armIcod">Ключ защиты АРМ</param>
        void SetIcodInfo(ArmIcod armIcod);

        /// <summary>
        /// Проверяет данные на корректность и соответствие ключу защиты АРМ
        /// и на то, что они уже не использовались. Для проверки данных на корректность
        /// и соответствие ключу защиты используется открытый ключ ЭЦП
        /// </summary>
        /// <param name="data">Данные импортируемого ключа защиты АРМ</param>
        /// <returns>Описание ключа защиты АРМ</returns>
        IcodInfo ValidateNewIcod(byte[] data);

        /// <summary>
        /// Проверяет срок действия ключа защиты АРМ
        /// </summary>
        /// <param name="icod">Ключ защиты АРМ</param>
        /// <returns>Истёк срок действия ключа защиты или нет</returns>
        bool CheckKeyExpiration(ArmIcod icod);
    }
}
