/*
 * Builds a delimited string by appending each item followed by the delimiter, and splits strings
 * apart again on that same delimiter. ToString removes the trailing delimiter only when it is
 * called, and the next Append puts it back. The trimmed flag records whether the buffer currently
 * lacks that final delimiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FendeLio 
{
    public class ERStringList
    {
        private const string DEFAULT_LIST_DELIM = "\r\n";

        private StringBuilder sb;
        private bool trimmed;
        private string delim;

        public ERStringList() : this(null) { }

        public ERStringList(string delim)
        {
            sb = new StringBuilder(200);
            this.delim = (String.IsNullOrEmpty(delim)) ? DEFAULT_LIST_DELIM : delim;
        }

        public ERStringList(char delim) : this(delim.ToString()) { }

        private void Trim()
        {
            if (!trimmed && sb.Length >= delim.Length && sb.Length > 0)
            {
                sb.Remove(sb.Length - delim.Length, delim.Length);
                trimmed = true;
            }
        }

        private void Untrim()
        {
            if (trimmed)
            {
                sb.Append(delim);
                trimmed = false;
            }
        }

        /// <summary>
        /// Example with ",": appending "a" and "b" gives "a,b,", ToString trims this to "a,b", and
        /// appending "c" then gives "a,b,c,".
        /// </summary>
        public void Append(object obj)
        {
            Untrim();
            sb.Append(obj.ToString());
            sb.Append(delim);
        }

        public override String ToString() 
        {
            Trim();
            return sb.ToString();
        }

        /// <summary>
        /// With ",", "a,,b" gives ["a","b"] when removeEmpty is true and ["a","","b"] when it is
        /// false.
        /// </summary>
        public string[] String2Array(string str, bool removeEmpty)
        {
            string[] strings = new string[] { delim };
                
            return str.Split(strings, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None );
        }

        public string[] String2Array(string str)
        {
            return String2Array(str, true);
        }
    }
}
