namespace JalvaTor.Framework.action
{
    /// <summary>
    /// Action behind a page that edits a single model. The strings returned by createModel,
    /// updateModel, eraseModel and refresh are navigation codes that pick the next page. They are
    /// not status messages.
    /// </summary>
    interface IModelAction<MODEL>
    {
        /// <summary>
        /// Получить модель
        /// </summary>
        /// <returns>Модель</returns>
        MODEL getModel();

        /// <summary>
        /// Assigns the model object as given, whereas setModelById loads the model by its
        /// identifier.
        /// </summary>
        void setModel(MODEL model);

        /// <summary>
        /// Загрузить модель по идентификатору
        /// </summary>
        /// <param name="id">Идентификатор модели</param>
        void setModelById(object id);

        /// <summary>
        /// Создать модель
        /// </summary>
        /// <returns>Специальный код для перехода на следующую страницу</returns>
        string createModel();

        /// <summary>
        /// Обновить модель
        /// </summary>
        /// <returns>Специальный код для перехода на следующую страницу</returns>
        string updateModel();

        /// <summary>
        /// Удалить модель
        /// </summary>
        /// <returns>Специальный код для перехода на следующую страницу</returns>
        string eraseModel();

        void init();
        void destroy();

        /// <summary>
        /// Получить модель с последними измениениями
        /// </summary>
        /// <returns>код для перехода</returns>
        string refresh();
    }
}
