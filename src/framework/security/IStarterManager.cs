using JalvaTor.Framework.util.xml.PojoClasses;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.security
{
    /// <summary>
    /// Интерфейс работы при первоначальной инициализации
    /// </summary>
    public interface IStarterManager
    {
        /// <summary>
        /// Загружает icod-сообщение с ключом защиты АРМа, проверяет 
        /// корректность и целостность.
        /// </summary>
        /// <param name="path">Путь к файлу, в котором находится icod-сообщение</param>
        /// <returns>Информация об АРМе, полученная из icod-сообщения</returns>
        IcodInfo LoadIcodFromDisk(string path);

        /// <summary>
        /// Добавляет новый АРМ в БД на основании данных из icod-сообщения
        /// </summary>
        /// <param name="icod">icod-сообщения</param>
        /// <param name="version">Версия ПО</param>
        /// <returns>Новый АРМ</returns>
        Arm AddNewArm(IcodInfo icod, string version);

        /// <summary>
        /// Добавляет новый ключ защиты АРМа в БД, ассоциирует с указанным АРМом
        /// </summary>
        /// <param name="icod">ключ защиты</param>
        /// <param name="path">Путь к файлу, в котором он хранится</param>
        /// <returns>Новый ключ защиты</returns>
        ArmIcod AddNewIcod(IcodInfo icod, string path);

        /// <summary>
        /// Обновляет данные об АРМ в БД, переназначает ключ защиты АРМа
        /// </summary>
        /// <param name="arm">АРМ</param>
        /// <param name="icod">Данные ключа защиты</param>
        /// <param name="version">Версия ПО</param>
        /// <returns>Обновленный АРМ</returns>
        Arm UpdateArm(Arm arm, IcodInfo icod, string version);
    }
}
