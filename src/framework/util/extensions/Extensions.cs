namespace JalvaTor.Framework.util.extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Класс-коллекция методов-расширений.
    /// </summary>
    public static class Extensions
    {

        /// <summary>
        /// Clones the specified list to clone.
        /// </summary>
        /// <param name="listToClone">The list to clone.</param>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            // Each item is copied through its own Clone, so copy depth depends on T. The returned
            // list is new.
            return listToClone.Select(item => (T)item.Clone())
                .ToList();
        }


    }
}
