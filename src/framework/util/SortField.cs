/*
 * Describes one sort on a named field: its direction, its case sensitivity and an NHibernate Order
 * built from them on first read and then cached. Changing the direction through Orders or reverse,
 * or setting IgnoreCase to a different value, drops the cache so the next HibernateOrder read
 * rebuilds it.
 */
namespace JalvaTor.Framework.util
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class SortField
    {
        public enum Order
        {
            asc = 0,
            desc = 1
        }

        /// <summary>
        /// Nothing in this class assigns it, so JoinModels returns null unless a derived class
        /// fills it.
        /// </summary>
        protected List<string> joinModels;
        protected string fieldName;
        protected string code;
        protected bool ignoreCase;
        protected NHibernate.Criterion.Order hibernateOrder;
        protected Order orders = Order.asc;

        public SortField(string fieldName)
            : this(fieldName, Order.asc)
        { }

        public SortField(string fieldName, Order order)
            : this(fieldName, order, true)
        { }

        public SortField(string fieldName, Order order, bool ignoreCase)
        {
            this.fieldName = fieldName;
            orders = order;
            this.ignoreCase = ignoreCase;
            // Code starts out equal to the field name and has no setter here.
            code = fieldName;
        }

        public List<string> JoinModels
        {
            get
            {
                return joinModels;
            }
        }

        public string FieldName
        {
            get
            {
                return fieldName;
            }
        }

        public string Code
        {
            get
            {
                return code;
            }
        }

        public Order Orders
        {
            get
            {
                return orders;
            }
            set
            {
                orders = value;
                hibernateOrder = null;
            }
        }

        public bool IgnoreCase
        {
            get
            {
                return ignoreCase;
            }
            set
            {
                // Setting the same value keeps the cached order.
                if (ignoreCase != value) { hibernateOrder = null; }
                ignoreCase = value;
            }
        }

        public NHibernate.Criterion.Order HibernateOrder
        {
            get
            {
                // Built on demand as ascending or descending on FieldName, and made
                // case-insensitive when ignoreCase is set.
                if (hibernateOrder == null)
                {
                    if (isAsc())
                    {
                        hibernateOrder = NHibernate.Criterion.Order.Asc(FieldName);
                    }
                    else
                    {
                        hibernateOrder = NHibernate.Criterion.Order.Desc(FieldName);
                    }
                    if (ignoreCase)
                    {
                        hibernateOrder.IgnoreCase();
                    }
                }
                return hibernateOrder;
            }
            set
            {
                // An order set here is returned as is until a direction or case change clears it.
                hibernateOrder = value;
            }
        }

        public bool isAsc()
        {
            return orders == Order.asc;
        }

        public bool isDesc()
        {
            return orders == Order.desc;
        }

        public Order reverse()
        {
            // Flips the direction and returns the new one, so asc becomes desc and desc becomes
            // asc.
            orders = orders != Order.asc ? Order.asc : Order.desc;
            hibernateOrder = null;
            return orders;
        }
    }
}
