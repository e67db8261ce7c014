/*
 * Wraps an IList<T> in a BindingList that can search by property name and presents itself as a
 * binding list view without filtering or advanced sorting. BindingList.Find and the public
 * Find(startIndex, property, key) both end in FindCore, which reads the property by reflection on
 * T and compares values with object.Equals. ApplySort, setting Filter and RemoveFilter throw
 * NotSupportedException, while Filter and SortDescriptions read as null.
 */
namespace JalvaTor.Framework.util
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;

    public class DataListView<T> : BindingList<T>, IBindingListView
    {
        /// <summary>
        /// Создает объект JalvaTor.Framework.util.DataListView обертывающий переданный список.
        /// </summary>
        /// <param name="list" type="System.Collections.Generic.IList{T}">         
        /// </param>
        public DataListView(IList<T> list)
           : base(list)
        { }

        /// <summary>
        /// Returning true lets the base BindingList.Find route its search to FindCore instead of
        /// throwing.
        /// </summary>
        protected override bool SupportsSearchingCore
        {
            get
            {
                return true;
            }
        }

        protected override int FindCore(PropertyDescriptor prop, object key)
        {
            return FindCore(0, prop, key);
        }

        protected int FindCore(int startIndex, PropertyDescriptor prop, object key)
        {
            // Only the descriptor's name is used for the reflection lookup. A null key returns -1
            // without scanning, and the first match at or after startIndex wins; Equals compares
            // boxed values by value, so an int key 5 matches a property holding 5.
            PropertyInfo prInfo = typeof(T).GetProperty(prop.Name);
            if (key != null)
            {
                for (int i = startIndex; i < this.Count; i++)
                {
                    T item = this.Items[i];
                    if (Equals(prInfo.GetValue(item, null), key)) return i;
                }
            }
            return -1;
        }

        public int Find(int startIndex, string property, object key)
        {
            // Check the properties for a property with the specified name.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            // The name lookup ignores case, so "login" finds a Login property; a start index of
            // zero or below searches from the first item.
            PropertyDescriptor prop = properties.Find(property, true);

            // If there is not a match, return -1 otherwise pass search to FindCore method.
            if (prop == null)
                return -1;
            else if (startIndex <= 0)
                return FindCore(prop, key);
            else
                return FindCore(startIndex, prop, key);
        }

        #region IBindingListView Members

        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            throw new NotSupportedException();
        }

        public string Filter
        {
            get
            {
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void RemoveFilter()
        {
            throw new NotSupportedException();
        }

        public ListSortDescriptionCollection SortDescriptions
        {
            get
            {
                return null;
            }
        }

        public bool SupportsAdvancedSorting
        {
            get
            {
                return false;
            }
        }

        public bool SupportsFiltering
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
