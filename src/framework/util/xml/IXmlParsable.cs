using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using JalvaTor.Framework.util.xml.PojoClasses;
using JalvaTor.Framework.model;

namespace JalvaTor.Framework.util.xml
{
    public interface IXmlParsable
    {
        /// <summary>
        /// Загружает файл данных, находящихся на диске
        /// </summary>
        /// <param name="uri">Путь к файлу на диске</param>
        /// <returns>Поток загруженного документа</returns>
        Stream LoadXmlFile(string uri);

        /// <summary>
        /// Загружает XML документ
        /// </summary>
        /// <param name="stream">Поток данных</param>
        /// <returns>XML документ</returns>
        XmlDocument LoadXml(System.IO.Stream stream);

        /// <summary>
        /// Загружает XML документ
        /// </summary>
        /// <param name="content">строка данных</param>
        /// <returns>XML документ</returns>
        XmlDocument LoadXml(string content);

        /// <summary>
        /// Загружает XML документ в сжатом и зашифрованном виде
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        /// <param name="armKey">Ключ шифрования</param>
        /// <returns>XML документ</returns>
        XmlDocument LoadXmlFromDecrypteZipFile(string filePath, string armKey);

        /// <summary>
        /// Загружает XML документ в сжатом виде
        /// </summary>
        /// <param name="filePath">Путь к файлу</param>
        /// <returns>XML документ</returns>
        XmlDocument LoadXmlFromZipFile(string filePath);

        /// <summary>
        /// Первоначальная проверка HELLO XML, полученного с ЦОДа или сохраненного
        /// на диске (сравнение версий, присланных в HELLO с версией на стороне АРМа)
        /// </summary>
        /// <param name="content">строка данных HELLO XML</param>
        /// <param name="schema">Схема XSD документа</param>
        /// <returns>XML документ</returns>
        XmlDocument PreParse(String content, String schema);

        /// <summary>
        /// Парсит HELLO XML, полученного с ЦОДа или сохраненного
        /// на диске
        /// </summary>
        /// <param name="content">строка данных HELLO XML</param>
        /// <param name="schema">Схема XSD документа</param>
        /// <returns>результат HELLO</returns>
        HelloResponse ParseHello(String content, String schema);

        /// <summary>
        /// Парсит XML документ в результат HELLO
        /// </summary>
        /// <param name="doc">HELLO XML</param>
        /// <returns>результат HELLO</returns>
        HelloResponse GetHelloResponse(XmlDocument doc);

        /// <summary>
        /// Возращает уровень протокола
        /// </summary>
        /// <param name="root">корневой элемент</param>
        /// <returns>уровень протокола</returns>
        string GetProtoVersion(XmlElement root);

        /// <summary>
        /// Возвращает информацию о сообщениях, доступных для синхронизации
        /// </summary>
        /// <param name="root">корневой элемент</param>
        /// <returns>доступные сообщения</returns>
        IList<string> GetMessages(XmlElement root);

        /// <summary>
        /// Возвращает параметры синхронизации для ЦОД
        /// </summary>
        /// <param name="root">корневой элемент</param>
        /// <returns>параметры синхронизации</returns>        
        IList<ProtoCfgInfo> GetCdbProtoCfgInfo(XmlElement root);

        /// <summary>
        /// Возвращает параметры синхронизации для SIM
        /// </summary>
        /// <param name="root">корневой элемент</param>
        /// <returns>параметры синхронизации</returns>        
        IList<ProtoCfgInfo> GetSimProtoCfgInfo(XmlElement root);

        /// <summary>
        /// Инициализация ProtoCfgInfo
        /// </summary>
        /// <param name="element">параметры синхронизации</param>
        /// <returns>параметры синхронизации</returns>
        ProtoCfgInfo GetProtoCfgInfo(XmlElement element);

        /// <summary>
        /// Парсит VERSION XML
        /// </summary>
        /// <param name="content">строка данных VERSION XML</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>VERSION объект</returns>
        PojoClasses.Version ParseVersion(String content, String schema);

        /// <summary>
        /// Возвращает информацию о версии программного комплекса
        /// </summary>
        /// <param name="doc">XML документ версии</param>
        /// <returns>информация о версии</returns>
        PojoClasses.Version GetVersion(XmlDocument doc);

        /// <summary>
        /// Возвращает информацию о файлах для обновлений
        /// </summary>
        /// <param name="root">корневой элемент</param>
        /// <returns>информацию о файлах</returns>
        IList<FileVersion> GetFileVersions(XmlElement root);

        /// <summary>
        /// Инициализация объекта FileVersion
        /// </summary>
        /// <param name="element">элемент файлы</param>
        /// <returns>информацию о файлы</returns>
        FileVersion GetFileVersion(XmlElement element);

        /// <summary>
        /// Возвращает дату конфигурации агента
        /// </summary>
        /// <param name="root">корневой элемент</param>
        /// <returns>дата конфигурации агента</returns>
        DateTime? GetLastDate(XmlElement root);

        /// <summary>
        /// Парсит ICOD
        /// </summary>
        /// <param name="icod">данные</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>информация о ключе</returns>
        IcodInfo ParseIcod(byte[] icod, String schema);

        /// <summary>
        /// Парсит ICOD
        /// </summary>
        /// <param name="content">строка данных</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>информация о ключе</returns>
        IcodInfo ParseIcod(String content, String schema);

        /// <summary>
        /// Парсит SAVECERTIFICATE XML
        /// </summary>
        /// <param name="content">строка данных</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>данные SAVECERTIFICATE</returns>
        SaveCertificate ParseSaveCertificate(String content, String schema);

        /// <summary>
        /// Инициализация данных SAVECERTIFICATE
        /// </summary>
        /// <param name="doc">XML документ</param>
        /// <returns>данные SAVECERTIFICATE</returns>
        SaveCertificate GetSaveCertificateResponse(XmlDocument doc);

        /// <summary>
        /// Парсит CERTIFICATECHANGES XML
        /// </summary>
        /// <param name="content">строка данных</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>данные CERTIFICATECHANGES</returns>
        CertificateChanges ParseChanges(String content, String schema);

        /// <summary>
        /// Инициализация данных CERTIFICATECHANGES
        /// </summary>
        /// <param name="doc">XML документ</param>
        /// <returns>данные CERTIFICATECHANGES</returns>
        CertificateChanges GetCertificateChanges(XmlDocument doc);

        /// <summary>
        /// Парсит ERROR XML
        /// </summary>
        /// <param name="content">строка данных</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>данные ERROR</returns>
        ErrorMsg ParseError(String content, String schema);

        /// <summary>
        ///  Парсит ERROR XML для SIM
        /// </summary>
        /// <param name="content">строка данных</param>
        /// <param name="schema">схема XSD</param>
        /// <returns>данные ERROR</returns>
        ErrorMsgSim ParseErrorSim(String content, String schema);

        /// <summary>
        /// Подготавливает файл для печати рапорта о проделанной работе
        /// </summary>
        /// <param name="certificateStat">Статистика проделанной работы</param>
        /// <param name="reportFile">XSLT-файл, по которому осуществляется
        /// преобразование</param>
        /// <returns>Поток, связанный с файлом рапорта о выполненной работе</returns>
        Stream PrepareStatReport(CertificateStat certificateStat, string reportFile);
    }
}
