/*
 * Parses a separated list of key=value pairs into a dictionary of nullable ints, and writes the
 * dictionary back out as text. A value that is not an integer is kept with a null value. An entry
 * without exactly one '=' or with a blank key is dropped. SetStringValueByKey changes only keys
 * already present and returns the rebuilt string.
 */
using System;
using System.Collections.Generic;

namespace JalvaTor.Framework.util
{
    public class MultiString
    {
        private string strValues;
        private string separator = ",";
        public IDictionary<string, int?> values;
        
        public MultiString(string sourceString, string separator)
        {
            strValues = sourceString;
            // A null or blank separator falls back to ","; any other separator is trimmed before
            // use.
            this.separator = (separator != null && separator.Trim() != "") ? separator.Trim() : this.separator;
            values = new Dictionary<string, int?>();
            if (sourceString == null || sourceString.Trim() == "")
                return;

            // ToCharArray makes each character its own delimiter, so the separator ";," splits on
            // either character.
            string[] keyValuePairs = sourceString.Split(this.separator.ToCharArray());
            foreach (String keyValuePair in keyValuePairs)
            {
                string[] keyValuePairSplit = keyValuePair.Split('=');
                // "a=1=2" splits into three parts and is skipped, as is "=5" with its blank key.
                if (keyValuePairSplit != null && keyValuePairSplit.Length == 2 &&
                    keyValuePairSplit[0] != null && keyValuePairSplit[0].Trim() != "")
                {
                    try
                    {
                        // A repeated key overwrites the earlier entry: "a=1,a=x" ends with a=null,
                        // because int.Parse throws on "x" and the catch stores null.
                        values[keyValuePairSplit[0].Trim()] = int.Parse(keyValuePairSplit[1].Trim());
                    }
                    catch
                    {
                        values[keyValuePairSplit[0].Trim()] = null;
                    }
                }
            }
        }

          /// <summary>
          /// Puts the separator before each "key=value" and then strips the leading one; null
          /// values print as an empty value, so {a:1, b:null} with "," gives "a=1,b=". Order
          /// follows the dictionary's enumeration.
          /// </summary>
          public string GetStringValues(string separator)
        {
            if (separator == null)
                separator = this.separator;
            string returnStr = "";
            ICollection<String> keys = values.Keys;
            foreach (String key in keys)
            {
                returnStr += separator + key + "=" + (values[key] == null ? "" : values[key].ToString());
            }
            return returnStr.StartsWith(separator) ? returnStr.Substring(separator.Length) : returnStr;
        }



        /// <summary>
        /// Returns one "key=value" string per entry, in dictionary enumeration order.
        /// </summary>
        public string[] GetValues(string separator)
        {
            if (separator == null)
                separator = this.separator;
            string[] returnStrArray;
            returnStrArray = new string[values.Count];
            ICollection<String> keys = values.Keys;
            int i = 0;
            foreach (String key in keys)
            {
                returnStrArray[i] = key + "=" + (values[key] == null ? "" : values[key].ToString());
                i++;
            }
            return returnStrArray;
        }

        public string GetStringValueByKey(String key)
        {
            // A blank key, an absent key and a null value all give an empty string.
            if (key == null || key.Trim() == "")
                return "";
            else
            {
                string returnStr = "";
                if (values.ContainsKey(key.Trim()))
                {
                    string resultval = (values[key.Trim()] == null ? "" : values[key.Trim()].ToString());
                    if (resultval == null)
                    {
                        resultval = "";
                    }
                    returnStr = resultval;
                }
                return returnStr;
            }
        }






        public string SetStringValueByKey(String key, String value)
        {
            if (key == null || key.Trim() == "")
                throw new System.ArgumentException();
            if (values.ContainsKey(key.Trim()))
            {
                int parsed;
                // A value that is not an integer stores null; a key not already present is
                // ignored, and the string is still rebuilt.
                values[key.Trim()] = int.TryParse(value, out parsed) ? parsed : (int?)null;
            }
            return GetSourceStringFromDictionary();
        }



        /// <summary>
        /// Joins entries with the separator plus a space, for example "a=1, b=2". GetStringValues
        /// uses no space.
        /// </summary>
        private string GetSourceStringFromDictionary()
        {
            String[] strArray = GetValues(this.separator);


            String returnStr = "";
            for (int i = 0; i < strArray.Length; i++)
            {
                returnStr += (i == strArray.Length - 1) ? strArray[i] : strArray[i] + this.separator + " ";
            }
            return returnStr;
        }
    }
}
