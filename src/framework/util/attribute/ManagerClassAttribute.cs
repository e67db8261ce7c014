/*
 * Lets a class be marked at most once with a Type, stored in the manager field.
 */
using System;

namespace JalvaTor.Framework.util.attribute
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ManagerClassAttribute : System.Attribute
    {
        public Type manager;
    }
}
