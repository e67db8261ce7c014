using System;
using System.Collections.Generic;
using JalvaTor.Framework.util;
using NHibernate;

namespace JalvaTor.Framework.manager
{
    /// <summary>
    /// Generic persistence contract for one model type over NHibernate. The InTransaction variants
    /// take the caller's ISession, so the object is created, updated or erased within that session
    /// rather than one chosen by the manager. The Quiet variants skip the check that the other
    /// variants perform. eraseModelInTransactionQuiet returns the erased model, while eraseModel
    /// returns nothing. getList comes in three forms. Without arguments it applies the initial
    /// filters. The other two forms take a Scroller with the current list parameters, plus either a
    /// prepared ICriteria or collections of Expression filters and SortField orderings.
    /// </summary>
    public interface IModelManager<MODEL>
    {
        /// <summary>
        /// Получить класс модели.
        /// </summary>
        /// <returns>Класс модели</returns>
        Type getModelClass();

        /// <summary>
        /// Создать модель.
        /// </summary>
        /// <param name="model">Модель с параметрами</param>
        /// <returns>Созданная модель</returns>
        MODEL createModel(MODEL model);

        /// <summary>
        /// Создать модель в транзакции.
        /// </summary>
        /// <param name="session">Сессия, в которой будет создан объект</param>
        /// <param name="model">Модель с параметрами</param>
        /// <returns>Созданная модель</returns>
        MODEL createModelInTransaction(ISession session, MODEL model);

        /// <summary>
        /// Создать модель в транзакции без проверки
        /// </summary>
        /// <param name="session">Сессия, в которой будет создан объект</param>
        /// <param name="model">Модель с параметрами</param>
        /// <returns>Созданная модель</returns>
        MODEL createModelInTransactionQuiet(ISession session, MODEL model);

        /// <summary>
        /// Обновить модель.
        /// </summary>
        /// <param name="model">Модель с параметрами</param>
        /// <returns>Обновленная модель</returns>
        MODEL updateModel(MODEL model);

        /// <summary>
        /// Обновить модель в транзакции.
        /// </summary>
        /// <param name="session">Сессия, в которой будет создан объект</param>
        /// <param name="model">Модель с параметрами</param>
        /// <returns>Обновленная модель</returns>
        MODEL updateModelInTransaction(ISession session, MODEL model);

        /// <summary>
        /// Удалить Модель.
        /// </summary>
        /// <param name="model">Модель с параметрами</param>
        void eraseModel(MODEL model);

        /// <summary>
        /// Удалить Модель в транзации без проверки
        /// </summary>
        /// <param name="session">Сессия, в которой будет удален объект</param>
        /// <param name="model">Модель с параметрами</param>
        /// <returns>Удаленная модель</returns>
        MODEL eraseModelInTransactionQuiet(ISession session, MODEL model);

        /// <summary>
        /// Загрузить модель по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор модели</param>
        /// <returns>Модель</returns>
        MODEL findModelById(object id);

        /// <summary>
        /// Прочитать список объектов из базы с начальными фильтрами.
        /// </summary>
        /// <returns>Список объектов</returns>
        Scroller<MODEL> getList();

        /// <summary>
        /// Получить список объектов из базы
        /// </summary>
        /// <param name="scroller">Текущие параметры списка объектов</param>
        /// <param name="cr">Критерия поиска</param>
        /// <returns>Список объектов</returns>
        Scroller<MODEL> getList(Scroller<MODEL> scroller, ICriteria cr);

        /// <summary>
        /// Получить список объектов из базы по критериям.
        /// </summary>
        /// <param name="scroller">Общая информация о списке объекто</param>
        /// <param name="expressions">Критерий</param>
        /// <param name="sortFields">Сортировка</param>
        /// <returns>Список объектов</returns>
        Scroller<MODEL> getList(Scroller<MODEL> scroller, ICollection<Expression> expressions, ICollection<SortField> sortFields);
    }
}
