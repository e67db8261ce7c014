/*
 * Base for screens that show a paged list of models with one current model being edited. State
 * lives in four fields: the current model, a Scroller holding the page position, size and rows,
 * the filter expressions keyed by criterion name, and the ordered sort fields. Nearly every
 * mutating method changes that state and then calls loadList, which asks the subclass's manager
 * for the page and replaces the Scroller with the result. Subclasses supply only getNewModel and
 * getModelManager. The string constants are outcome codes returned by the action methods.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;

namespace JalvaTor.Framework.action
{
    /// <summary>
    /// Базовое действие со списком моделей: текущая модель, страницы списка,
    /// фильтры (именованные выражения) и сортировка
    /// </summary>
    public abstract class AbstractModelListAction<MODEL> : IModelListAction<MODEL> where MODEL : AbstractModel
    {
        /// <summary>
        /// Outcome codes: CRUD methods return CREATE, UPDATE, ERASE or REFRESH, and paging methods
        /// return LIST.
        /// </summary>
        public const string CREATE = "create";
        public const string UPDATE = "update";
        public const string ERASE = "erase";
        public const string REFRESH = "refresh";
        public const string LIST = "list";

        protected MODEL model;
        /// <summary>
        /// loadList replaces this object with the one the manager returns, so a Scroller reference
        /// taken earlier can go stale.
        /// </summary>
        protected Scroller<MODEL> scroller = new Scroller<MODEL>();
        /// <summary>
        /// Only the values go to the manager, so every stored expression takes part in each load;
        /// defaultFind clears their values but keeps the entries.
        /// </summary>
        protected IDictionary<string, Expression> expressions = new Dictionary<string, Expression>();
        /// <summary>
        /// Order is significant: the manager receives the fields in list order, and sort appends
        /// new fields in add mode.
        /// </summary>
        protected List<SortField> sortFields = new List<SortField>();
        protected bool showFilterPanel;

        /// <summary>
        /// Новая модель для создания
        /// </summary>
        public abstract MODEL getNewModel();

        /// <summary>
        /// Менеджер моделей списка
        /// </summary>
        protected abstract IModelManager<MODEL> getModelManager();

        /// <summary>
        /// Перечитать текущую страницу списка с фильтрами и сортировкой
        /// </summary>
        protected void loadList()
        {
            // Passes the current position and row count and assigns back the returned Scroller,
            // which carries RetList, AllRowCount and the position read by getPage.
            scroller = getModelManager().getList(scroller, expressions.Values, sortFields);
        }

        public MODEL getModel()
        {
            return model;
        }

        public void setModel(MODEL model)
        {
            this.model = model;
        }

        public void setModelById(object id)
        {
            model = getModelManager().findModelById(id);
        }

        public string createModel()
        {
            // The instance returned by the manager replaces model, and the list is reloaded so it
            // reflects the change.
            model = getModelManager().createModel(model);
            loadList();
            return CREATE;
        }

        public string updateModel()
        {
            model = getModelManager().updateModel(model);
            loadList();
            return UPDATE;
        }

        public string eraseModel()
        {
            getModelManager().eraseModel(model);
            // After erasing, the current model becomes a fresh new model rather than null.
            model = getNewModel();
            loadList();
            return ERASE;
        }

        public void init()
        {
            model = getNewModel();
            // init resets to the first page before the first load.
            scroller.first();
            loadList();
        }

        public void destroy()
        {
            // Clearing RetList makes the next getList call reload.
            model = default(MODEL);
            scroller.RetList = null;
        }

        public string refresh()
        {
            // An Id of 0 marks an unsaved model, which is kept as is instead of being re-read.
            if (model != null && model.Id != 0)
                model = getModelManager().findModelById(model.Id);
            loadList();
            return REFRESH;
        }

        public IList<MODEL> getList()
        {
            // Loads lazily on first access or after destroy.
            if (scroller.RetList == null) loadList();
            return scroller.RetList;
        }

        public Scroller<MODEL> getScroller()
        {
            return scroller;
        }

        public int getAllRowCount()
        {
            return scroller.AllRowCount;
        }

        public int getRowCount()
        {
            return scroller.RowCount;
        }

        public void setRowCount(int count)
        {
            scroller.RowCount = count;
            loadList();
        }

        public string next()
        {
            scroller.next();
            loadList();
            return LIST;
        }

        public bool hasNext()
        {
            return scroller.hasNext();
        }

        public string prev()
        {
            scroller.prev();
            loadList();
            return LIST;
        }

        public bool hasPrev()
        {
            return scroller.hasPrev();
        }

        public string first()
        {
            scroller.first();
            loadList();
            return LIST;
        }

        public int getFirst()
        {
            return scroller.StartPos;
        }

        public void setFirst(int pos)
        {
            scroller.StartPos = pos;
            loadList();
        }

        public string last()
        {
            scroller.last();
            loadList();
            return LIST;
        }

        /// <summary>
        /// Позиция за последней строкой текущей страницы
        /// </summary>
        public int getLast()
        {
            // Example: StartPos 20 with 10 rows loaded gives 30; before any load it equals
            // StartPos.
            return scroller.StartPos + (scroller.RetList == null ? 0 : scroller.RetList.Count);
        }

        public void find()
        {
            scroller.first();
            loadList();
        }

        public void defaultFind()
        {
            // Values are cleared but the expressions stay registered, then the search restarts
            // from the first page.
            foreach (Expression expression in expressions.Values)
            {
                expression.ExpValue = null;
            }
            find();
        }

        public bool getShowFilterPanel()
        {
            return showFilterPanel;
        }

        public void setShowFilterPanel(bool showFilterPanel)
        {
            this.showFilterPanel = showFilterPanel;
        }

        /// <summary>
        /// Переход на страницу (с 1)
        /// </summary>
        public void setPage(int page)
        {
            // Pages start at 1: page 3 with RowCount 10 gives StartPos 20.
            scroller.StartPos = (page - 1) * scroller.RowCount;
            loadList();
        }

        public int getPage()
        {
            // A non-positive RowCount is treated as a single page, which also avoids dividing by
            // zero.
            if (scroller.RowCount <= 0) return 1;
            // Example: StartPos 20 and RowCount 10 give 29 / 10 + 1 = 3; StartPos 25 gives 34 / 10
            // + 1 = 4, so a partial offset rounds up.
            return (scroller.StartPos + scroller.RowCount - 1) / scroller.RowCount + 1;
        }

        public int getPageAmount()
        {
            // An empty result still reports one page.
            if (scroller.RowCount <= 0 || scroller.AllRowCount == 0) return 1;
            // Ceiling division: 25 rows at 10 per page give 34 / 10 = 3 pages.
            return (scroller.AllRowCount + scroller.RowCount - 1) / scroller.RowCount;
        }

        public object getExpressionValue(string criterionName)
        {
            Expression expression = getExpression(criterionName);
            return expression == null ? null : expression.ExpValue;
        }

        public Expression getExpression(string criterionName)
        {
            Expression expression;
            // An unknown criterion name yields null instead of throwing.
            return expressions.TryGetValue(criterionName, out expression) ? expression : null;
        }

        /// <summary>
        /// Устанавливает единственное поле сортировки
        /// </summary>
        public void setSort(string code, bool ascending, bool ignoreCase)
        {
            // Replaces every sort field with one, and unlike sort it does not reload the list.
            sortFields.Clear();
            sortFields.Add(new SortField(code, ascending ? SortField.Order.asc : SortField.Order.desc, ignoreCase));
        }

        public void sort(string code)
        {
            sort(code, false);
        }

        public void sort(string code, bool addMode)
        {
            sort(code, addMode, false);
        }

        public void sortIgnoreCase(string code)
        {
            sortIgnoreCase(code, false);
        }

        public void sortIgnoreCase(string code, bool addMode)
        {
            sort(code, addMode, true);
        }

        /// <summary>
        /// Повторная сортировка по тому же полю меняет направление, по другому полю -
        /// заменяет сортировку или, в режиме добавления, добавляет поле
        /// </summary>
        protected void sort(string code, bool addMode, bool ignoreCase)
        {
            // Fields are matched by FieldName; a repeat sort on a field calls reverse on it and
            // overwrites its IgnoreCase flag.
            SortField sortField = sortFields.FirstOrDefault(field => field.FieldName == code);
            if (sortField != null)
            {
                sortField.reverse();
                sortField.IgnoreCase = ignoreCase;
                // Outside add mode every other field is dropped, leaving only this field with its
                // reversed order.
                if (!addMode) sortFields.RemoveAll(field => field != sortField);
            }
            else
            {
                // A new field starts ascending; in add mode it is appended after the existing
                // fields.
                if (!addMode) sortFields.Clear();
                sortFields.Add(new SortField(code, SortField.Order.asc, ignoreCase));
            }
            loadList();
        }
    }
}
