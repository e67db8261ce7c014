/*
 * Generic data access base for one AbstractModel type. It uses the NHibernateSessionManager
 * registered in GlobalContextService, so SetNHibernateSessionManager and InitSessionFactory must
 * have run first. Each plain CRUD method owns a whole unit of work: open the context session,
 * begin a transaction, validate, save, merge or delete, flush and commit, closing the session in
 * finally. On failure it rolls back and rethrows as AppException. The InTransaction variants work
 * on a session the caller passes in, and they neither commit nor close it. Listing builds an
 * ICriteria from Expression filters and SortField orders, sharing one join dictionary so each
 * association path gets a single subcriteria. Scroller carries paging, the total count and the
 * results.
 */
using System;
using System.Collections.Generic;
using NHibernate.Criterion;
using NHibernate;
using NHibernate.Transform;
using NHibernate.Impl;
using System.Reflection;
using JalvaTor.Framework.exception;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util;
using JalvaTor.Framework.model;
using Expression = JalvaTor.Framework.util.Expression;

namespace JalvaTor.Framework.manager
{
    public abstract class OrmModelManager<MODEL> : IModelManager<MODEL> where MODEL : AbstractModel
    {
        
        /// <summary>
        /// The mapped type that createCriteria() queries. List queries use it instead of
        /// typeof(MODEL).
        /// </summary>
        public abstract Type getModelClass();

        public NHibernateSessionManager SessionManager
        {
            get
            {
                return GlobalContextService.GetNHibernateSessionManager();
            }
        }

        public OrmModelManager()
        {
        }

        /// <summary>
        /// Only makes sure the context session exists before the transaction starts. Overrides can
        /// add to it.
        /// </summary>
        protected virtual void beforeCRUD(MODEL model)
        {
            SessionManager.GetSession();            
        }

        /// <summary>
        /// Runs after the commit. The finally blocks then close the session again, which has no
        /// further effect because CloseSession skips a closed or missing session.
        /// </summary>
        protected virtual void afterCRUD(MODEL model)
        {
            SessionManager.CloseSession();
        }
        /// <summary>
        /// Hook for subclasses. isNew is true for creates and false for updates. The object it
        /// returns, not the argument, is what gets saved or merged.
        /// </summary>
        protected virtual MODEL validateModel(MODEL model, Boolean isNew)
        {
            return model;
        }

        public virtual MODEL createModel(MODEL model)
        {
            try
            {
                beforeCRUD(model);
                SessionManager.BeginTransaction();
                model = validateModel(model, true);
                SessionManager.GetSession().Save(model);
                // The session's flush mode is Never, so the commit would not write the insert.
                // This Flush sends it inside the transaction.
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                // Reloads the saved row into model, picking up values set by the database. It must
                // come before afterCRUD, which closes the session.
                SessionManager.GetSession().Refresh(model);
                afterCRUD(model);
            }
            catch (AppException e)
            {
                SessionManager.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                SessionManager.RollbackTransaction();
                throw new AppException("error_model_create", e);
            }
            finally
            {
                SessionManager.CloseSession();
            }
            return model;
        }

        /// <summary>
        /// Validates, saves and flushes through the caller's session. Begin, commit, rollback and
        /// close stay with the caller, and a failure here rolls nothing back.
        /// </summary>
        public virtual MODEL createModelInTransaction(ISession session, MODEL model)
        {
            try
            {
                model = validateModel(model, true);
                session.Save(model);
                session.Flush();
            }
            catch (AppException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new AppException("error_model_create", e);
            }
            return model;
        }

        /// <summary>
        /// Saves without validation or flush, so the row may only be written when the caller later
        /// flushes.
        /// </summary>
        public virtual MODEL createModelInTransactionQuiet(ISession session, MODEL model)
        {
            try
            {
                session.Save(model);
            }
            catch (AppException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new AppException("error_model_create", e);
            }
            return model;
        }

        public virtual MODEL updateModel(MODEL model)
        {
            try
            {
                beforeCRUD(model);
                SessionManager.BeginTransaction();
                model = validateModel(model, false);
                // Merge copies the state of a possibly detached model onto the session's
                // persistent instance and returns that instance. The returned instance replaces
                // model and is what the caller gets back.
                model = SessionManager.GetSession().Merge(model);
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                afterCRUD(model);
            }
            catch (AppException e)
            {
                SessionManager.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                SessionManager.RollbackTransaction();
                throw new AppException("error_model_create", e);
            }
            finally
            {
                SessionManager.CloseSession();
            }
            return model;
        }

        /// <summary>
        /// Same unit of work as updateModel, but it skips validateModel, so the object is merged as
        /// given.
        /// </summary>
        public virtual MODEL updateModelWithoutValidate(MODEL model)
        {
            try
            {
                beforeCRUD(model);
                SessionManager.BeginTransaction();
                model = SessionManager.GetSession().Merge(model);
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                afterCRUD(model);
            }
            catch (AppException e)
            {
                SessionManager.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                SessionManager.RollbackTransaction();
                throw new AppException("error_model_create", e);
            }
            finally
            {
                SessionManager.CloseSession();
            }
            return model;
        }

        /// <summary>
        /// Validates, merges into the caller's session and flushes. It returns the merged
        /// persistent instance and leaves the transaction to the caller.
        /// </summary>
        public virtual MODEL updateModelInTransaction(ISession session, MODEL model)
        {
            try
            {
                model = validateModel(model, false);
                model = session.Merge(model);
                session.Flush();
            }
            catch (AppException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new AppException("error_model_create", e);
            }
            return model;
        }

        public virtual void eraseModel(MODEL model)
        {
            try
            {
                // A null model does nothing, and the finally block still closes the context
                // session.
                if (model == null) return;
                beforeCRUD(model);
                SessionManager.BeginTransaction();
                // Attaches a detached model to this session first, and the merged copy is what
                // gets deleted.
                model = SessionManager.GetSession().Merge(model);
                SessionManager.GetSession().Delete(model);
                SessionManager.GetSession().Flush();
                SessionManager.CommitTransaction();
                model = null;
                afterCRUD(model);
            }
            catch (AppException e)
            {
                SessionManager.RollbackTransaction();
                throw e;
            }
            catch (Exception e)
            {
                SessionManager.RollbackTransaction();
                throw new AppException("error_model_create", e);
            }
            finally
            {
                SessionManager.CloseSession();
            }
        }

        public virtual MODEL findModelById(Object id)
        {
            try
            {
                // Converts id to the type of MODEL's public Id property before Get. For a long Id,
                // the string "42" becomes 42L. MODEL needs such a property.
                Object obj = Convert.ChangeType(id, typeof(MODEL).GetProperty("Id").PropertyType);
                MODEL model = SessionManager.GetSession().Get<MODEL>(obj);
                return model;
            }
            finally
            {
                // The session closes before the caller uses the result, so the returned entity is
                // detached. A missing row gives null.
                SessionManager.CloseSession();
            }
        }

        protected ICriteria createCriteria()
        {
            return createCriteria(getModelClass());
        }

        protected ICriteria createCriteria(Type modelClass)
        {
            // Criteria run on the context session, and the list methods below leave that session
            // open after the query.
            SessionManager.GetSession().FlushMode = FlushMode.Never;
            return SessionManager.GetSession().CreateCriteria(modelClass);
        }

        /// <summary>
        /// Clamps the scroller's window to the known total and writes the clamped start back to
        /// scroller.StartPos. With AllRowCount 25, RowCount 10 and StartPos 20, the start becomes
        /// 15, so rows 15 to 24 are fetched. A RowCount of 0 or less means all 25 rows from 0. With
        /// AllRowCount 0 and a positive RowCount, the start always ends at 0.
        /// </summary>
        protected void createLimit(ICriteria criteria, Scroller<MODEL> scroller)
        {
            if (scroller != null)
            {
                int startPoint = scroller.StartPos;
                int rowCount = scroller.RowCount;
                int allRowCount = scroller.AllRowCount;

                if (rowCount <= 0)
                    rowCount = allRowCount;
                if (startPoint > allRowCount - rowCount)
                    startPoint = allRowCount - rowCount;
                if (startPoint < 0)
                    startPoint = 0;

                scroller.StartPos = startPoint;

                criteria.SetFirstResult(startPoint);
                criteria.SetMaxResults(rowCount);
            }
        }

        /// <summary>
        /// Adds each expression's FieldCriterion either to the root criteria or to a left outer
        /// join subcriteria. Joins are cached in joinCr by dotted path. For example, JoinModelName
        /// "a" with a SubExpression chain naming "b" then "c" uses keys "a", "a.b" and "a.b.c".
        /// Each level is created under the previous one, and the criterion goes on the deepest.
        /// Expressions whose FieldCriterion is null add no join at all.
        /// </summary>
        protected ICriteria updateCriteria(ICriteria criteria, ICollection<Expression> expressions, IDictionary<String, ICriteria> joinCr)
        {
            if (expressions != null)
            {
                
                foreach (Expression expression in expressions)
                {
                    NHibernate.Criterion.ICriterion fieldCriterion = expression.FieldCriterion;
                    if (fieldCriterion != null)
                    {
                        ICriteria cr = criteria;

                        if (expression.JoinModelName != null)
                        {
                            
                            
                            try
                            {
                                // The indexer throws for a missing key, which is taken to mean the
                                // join doesn't exist yet.
                                cr = joinCr[expression.JoinModelName];
                            }
                            catch (KeyNotFoundException e)
                            {
                                cr = null;
                            }

                            if (cr == null)
                            {
                                cr = criteria.CreateCriteria(expression.JoinModelName, NHibernate.SqlCommand.JoinType.LeftOuterJoin);
                                joinCr[expression.JoinModelName] = cr;
                            }

                            Expression subExpression = expression.SubExpression;
                            String prefixFrom = expression.JoinModelName;

                            while (subExpression != null)
                            {
                                if (subExpression.JoinModelName != null)
                                {
                                    prefixFrom = prefixFrom + "." + subExpression.JoinModelName;

                                    ICriteria cr2;
                                    try
                                    {
                                        cr2 = joinCr[prefixFrom];
                                    }
                                    catch (KeyNotFoundException e)
                                    {
                                        cr2 = null;
                                    }

                                    if (cr2 == null)
                                    {

                                        cr2 = cr.CreateCriteria(subExpression.JoinModelName, NHibernate.SqlCommand.JoinType.LeftOuterJoin);
                                        joinCr[prefixFrom] = cr2;
                                    }

                                    cr = cr2;
                                }

                                subExpression = subExpression.SubExpression;
                            }




                        }

                        cr.Add(fieldCriterion);
                    }
                }
            }
            return criteria;
        }

        /// <summary>
        /// Builds the filtered criteria. When scroller.GetAllRowCount is set, it clones the
        /// criteria and turns the original into a row count query whose result goes to AllRowCount.
        /// The clone, not the original, then receives the limit and order and is returned.
        /// </summary>
        protected ICriteria getCriteria(Scroller<MODEL> scroller, ICollection<Expression> expressions, ICollection<SortField> sortFields)
        {

            ICriteria criteria = createCriteria();

            
            ICriteria countCriteria = null;
            var joinCr = new Dictionary<String, ICriteria>();
            updateCriteria(criteria, expressions, joinCr);

            if (scroller != null)
            {
                if (scroller.GetAllRowCount)
                {
                    //Выяснение количества записей в списке
                    countCriteria = (ICriteria)((ICloneable)criteria).Clone();
                    // The clone was taken before this projection, so it still selects whole
                    // entities.
                    criteria.SetProjection(Projections.RowCount());
                    object objCount = criteria.UniqueResult();
                    scroller.AllRowCount = objCount == null ? 0 : Convert.ToInt32(objCount);
                    criteria.SetResultTransformer(Transformers.RootEntity);
                }
                if (countCriteria == null)
                    createLimit(criteria, scroller);
                else
                    createLimit(countCriteria, scroller);
            }

            // The clone's join subcriteria are separate objects from those cached in joinCr, and
            // updateCriteriaOrder resolves them through GetRootCriteria.
            if (countCriteria == null)
                updateCriteriaOrder(criteria, sortFields, joinCr);
            else
                updateCriteriaOrder(countCriteria, sortFields, joinCr);


            return countCriteria == null ? criteria : countCriteria;
        }

        /// <summary>
        /// Follows Subcriteria.Parent links up to the CriteriaImpl root, so two criteria can be
        /// tested for belonging to the same query.
        /// </summary>
        private static CriteriaImpl GetRootCriteria(ICriteria criteria)
        {
            return criteria is CriteriaImpl ? (CriteriaImpl)criteria : GetRootCriteria(((CriteriaImpl.Subcriteria)criteria).Parent);
        }

        /// <summary>
        /// Adds each SortField's order to the root criteria or to the join named by its JoinModels
        /// path, built up as "a", then "a.b". A cached join is reused only if it belongs to the
        /// same root as criteria. Otherwise, as for a cloned count query, the join with the same
        /// path is looked up inside criteria. A join that isn't found is created from the root with
        /// the full dotted path and cached.
        /// </summary>
        protected void updateCriteriaOrder(ICriteria criteria, ICollection<SortField> sortFields, IDictionary<String, ICriteria> joinCr)
        {
            if (sortFields != null)
            {
                foreach (SortField sortField in sortFields)
                {
                    ICriteria cr = criteria;
                    String joinPath = null;
                    if (sortField.JoinModels != null)
                    {
                        foreach (String model in sortField.JoinModels)
                        {
                            String pathKey = model;
                            if (joinPath != null)
                            {
                                pathKey = joinPath + "." + model;
                            }
                            ICriteria criteria2;
                            try
                            {
                                criteria2 = joinCr[pathKey];
                            }
                            catch (KeyNotFoundException e)
                            {
                                criteria2 = null;
                            }

                            if (criteria2 != null && GetRootCriteria(criteria2) != GetRootCriteria(criteria))
                            {
                                criteria2 = criteria.GetCriteriaByPath(((CriteriaImpl.Subcriteria)criteria2).Path);
                            }

                            if (criteria2 == null)
                            {
                                criteria2 = criteria.CreateCriteria(pathKey, NHibernate.SqlCommand.JoinType.LeftOuterJoin);
                                joinCr.Add(pathKey, criteria2);
                            }
                            cr = criteria2;
                            joinPath = pathKey;
                        }
                    }
                    cr.AddOrder(sortField.HibernateOrder);
                }
            }
        }
        

        /// <summary>
        /// Filter-only list, with no paging, no count and no order.
        /// </summary>
        public IList<MODEL> getList(IList<Expression> expressions)
        {
            return this.getList(null, expressions, null).RetList;
        }

        public virtual Scroller<MODEL> getList(Scroller<MODEL> scroller, ICollection<Expression> expressions, ICollection<SortField> sortFields)
        {
            ICriteria criteria = null;
            try
            {
                // A missing scroller is replaced with a new one, whose RetList carries the result.
                if (scroller == null)
                    scroller = new Scroller<MODEL>();
                criteria = getCriteria(scroller, expressions, sortFields);
                scroller.RetList = criteria.List<MODEL>();
                return scroller;
            }
            catch (Exception e)
            {
                // Every failure, AppException included, comes out as "error_model_list".
                throw new AppException("error_model_list", e);
            }
        }

        /// <summary>
        /// Hands a criteria the caller has already built, together with its join dictionary, to the
        /// ICriteria overload of getCriteria for count, paging and order.
        /// </summary>
        protected ICriteria joinCriteria(Scroller<MODEL> scroller, ICollection<Expression> expressions, ICollection<SortField> sortFields, ICriteria criteria, IDictionary<String, ICriteria> joinCr)
        {
            return getCriteria(scroller, criteria, sortFields, joinCr);
        }

        /// <summary>
        /// Runs the given criteria as it stands, with no paging, ordering or exception wrapping.
        /// </summary>
        public Scroller<MODEL> getList(Scroller<MODEL> scroller, ICriteria cr)
        {
            if (scroller == null)
                scroller = new Scroller<MODEL>();
            scroller.RetList = cr.List<MODEL>();
            return scroller;
        }

        public Scroller<MODEL> getList()
        {
            return getList(null, null, null);
        }

        /// <summary>
        /// Same count, limit and order steps as the expression-based getCriteria, but on the given
        /// criteria or a fresh one. joinCr must not be null when any sort field has JoinModels.
        /// </summary>
        protected ICriteria getCriteria(Scroller<MODEL> scroller, ICriteria cr, ICollection<SortField> sortFields, IDictionary<String, ICriteria> joinCr)
        {

            if (cr == null)
                cr = createCriteria();

            ICriteria countCriteria = null;

            if (scroller != null)
            {
                if (scroller.GetAllRowCount)
                {
                    //Выяснение количества записей в списке
                    countCriteria = (ICriteria)((ICloneable)cr).Clone();
                    cr.SetProjection(Projections.RowCount());
                    object objCount = cr.UniqueResult();
                    scroller.AllRowCount = objCount == null ? 0 : Convert.ToInt32(objCount);
                    cr.SetResultTransformer(Transformers.RootEntity);
                }
                if (countCriteria == null)
                    createLimit(cr, scroller);
                else
                    createLimit(countCriteria, scroller);
            }

            if (countCriteria == null)
                updateCriteriaOrder(cr, sortFields, joinCr);
            else
                updateCriteriaOrder(countCriteria, sortFields, joinCr);


            return countCriteria == null ? cr : countCriteria;


        }

        /// <summary>
        /// Deletes through the caller's session without merge or flush, and returns the same model.
        /// Flush and commit are left to the caller.
        /// </summary>
        public virtual MODEL eraseModelInTransactionQuiet(ISession session, MODEL model)
        {
           
            try
            {
                session.Delete(model);
            }
            catch (AppException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new AppException("error_model_create", e);
            }
            return model;
        }
    }
}
