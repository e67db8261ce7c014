/*
 * Keeps one true or false flag per enum member name and converts the flags to and from a single
 * separator-joined string. The constructor fixes the set of names. SetString, SetValue and
 * EraseValue only change flags of names already present, and GetString and GetValues read the
 * flags back as text or as enum values.
 */
using System;
using System.Collections.Generic;

namespace JalvaTor.Framework.util
{
    public class MultiStringSimple
    {
        public IDictionary<String, Boolean> values;
        private String separator = ",";
        private Type enumType;

        /// <summary>
        /// The first element's type is kept for GetValues. Every element must be an Enum, and a
        /// duplicate makes Add throw.
        /// </summary>
        public MultiStringSimple(Array obj, String separator)
        {
            values = new Dictionary<string, bool>();
            this.separator = separator;
            if (obj != null && obj.Length > 0)
            {
                enumType = obj.GetValue(0).GetType();
                foreach (Enum e in obj)
                {
                    values.Add(e.ToString(), false);
                }
            }
        }


        public IList<Enum> GetValues()
        {
            IList<Enum> tempList = new List<Enum>();
            if (enumType != null)
                if (enumType.IsEnum)
                {
                    Array enumValues = Enum.GetValues(enumType);
                    // Members missing from values are skipped through the caught exception, and
                    // the results follow Enum.GetValues order.
                    foreach (Enum e in enumValues)
                    {
                        try
                        {
                            if (values[e.ToString()]) tempList.Add(e);
                        }
                        catch (KeyNotFoundException e1)
                        {
                       
                        }
                    }
                }

            return tempList;
        }

        public void SetString(String str)
        {
            List<String> keyList = new List<string>(values.Keys);
            // With names A, B, C and separator ",", the string "A,C" sets A and C and clears B.
            // Names not in values are ignored, and an empty or null string clears every flag.
            String[] names = String.IsNullOrEmpty(str) ? new String[0] : str.Split(new[] { separator }, StringSplitOptions.None);
            foreach (String key in keyList)
            {
                if (Array.IndexOf(names, key) >= 0) values[key] = true; else values[key] = false;
            }
        }
        public String GetString()
        {
            String str = "";
            foreach (String key in values.Keys)
            {
                if (values[key])
                {
                    str = str + key + separator;
                }
            }
            // Drops the trailing separator. With no flag set, the result is null rather than an
            // empty string.
            if (!String.IsNullOrEmpty(str) && !String.IsNullOrEmpty(separator)) str = str.Substring(0, str.Length - separator.Length);
            return str.Length == 0 ? null : str;
        }
      
        public bool Get(String value)
        {
            try
            {
               return values[value];                
            }
            catch (KeyNotFoundException e)
            {
                // A name that isn't in values reads as true.
                return true;
            }
        }

        public void SetValue(String value)
        {
            if (values.ContainsKey(value)) values[value] = true;
        }

        public void EraseValue(String value)
        {
            if (values.ContainsKey(value)) values[value] = false;
        }

    }

}
