using System.Collections.Generic;
using JalvaTor.Framework.model;
using NHibernate;
using JalvaTor.Framework.util;


namespace JalvaTor.Framework.action {   
    /// <summary>
    /// Adds paging, filtering and sorting of a model list to the single-model action. Like the
    /// create, update and erase methods, next, prev, first and last return navigation codes.
    /// </summary>
    interface IModelListAction<MODEL> : IModelAction<MODEL>
    {

        /// <summary>
        /// Получить список моделей
        /// </summary>
        /// <returns>список моделей</returns>
        IList<MODEL> getList();

        /// <summary>
        /// Scroller is the type the managers' getList overloads take and return as the current list
        /// parameters.
        /// </summary>
        Scroller<MODEL> getScroller();

        /// <summary>
        /// Получить общее количество записей, нужно для пейджинга
        /// </summary>
        /// <returns>Количество записей</returns>
        int getAllRowCount();

        int getRowCount();

        void setRowCount(int count);

        /// <summary>
        /// Следующая страница
        /// </summary>
        /// <returns>Специальный код для перехода на следующую страницу</returns>
        string next();

        /// <summary>
        /// Проверка наличия страницы
        /// </summary>
        /// <returns>Есть ли следующая страница</returns>
        bool hasNext();

        /// <summary>
        /// Предыдущая страница
        /// </summary>
        /// <returns>Специальный код для перехода на предыдущую страницу</returns>
        string prev();

        /// <summary>
        /// Проверка наличия страницы
        /// </summary>
        /// <returns>Есть ли предыдущая страница</returns>
        bool hasPrev();

        
        
        string first();

        
        /// <summary>
        /// getFirst and setFirst work with a numeric position. first() moves the list and returns a
        /// navigation code instead.
        /// </summary>
        int getFirst();
        void setFirst(int pos);
        string last();
        int getLast();

        
        void find();
        void defaultFind();

        bool getShowFilterPanel();
        void setShowFilterPanel(bool showFilterPanel);

        /// <summary>
        /// Pages are addressed by number here, alongside the row position used by getFirst and
        /// setFirst.
        /// </summary>
        void setPage(int page);
        int getPage();
        int getPageAmount();
                
        /// <summary>
        /// Filter criteria are looked up by name. This returns the criterion's value, and
        /// getExpression returns the Expression itself.
        /// </summary>
        object getExpressionValue(string criterionName);

        Expression getExpression(string criterionName);
        
        void sort(string code);
        /// <summary>
        /// Overload with an addMode flag. The single-argument sort takes no such flag.
        /// </summary>
        void sort(string code, bool addMode);

        void sortIgnoreCase(string code);
        void sortIgnoreCase(string code, bool addMode);
    }
}
