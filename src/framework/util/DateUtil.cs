using System;
using System.Globalization;

namespace JalvaTor.Framework.util
{
    /// <summary>
    /// Работа с датами
    /// </summary>
    public static class DateUtil
    {
        /// <summary>
        /// Дата из строки вида "dd.MM.yyyy"
        /// </summary>
        public static DateTime GetDateFromString(string date)
        {
            return DateTime.ParseExact(date.Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Начало дня
        /// </summary>
        public static DateTime BeginOfDay(DateTime date)
        {
            return date.Date;
        }

        /// <summary>
        /// Конец дня
        /// </summary>
        public static DateTime EndOfDay(DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        /// <summary>
        /// Проверяет, что первая дата позже второй не более чем на месяц
        /// </summary>
        public static bool Date1GTDate2WithinMonth(DateTime date1, DateTime date2)
        {
            return date1 > date2 && date1 <= date2.AddMonths(1);
        }
    }
}
