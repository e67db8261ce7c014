/*
 * Marks a field with an RGB color held as three ints; nothing here limits their range.
 */
using System;

namespace JalvaTor.Framework.util.attribute
{
    /// <summary>
    /// Цвет значения (RGB)
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ColorAttribute : Attribute
    {
        public int red;
        public int green;
        public int blue;
    }
}
