/*
 * Joins a list of strings into one comma-separated string.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BlobExplorer
{
    internal static class ListExtensions
    {
        public static string GetDelimitedList(this List<string> source)
        {

            string val = "";
            for (int x=0;x< source.Count;x++)
            {
                val += source[x];
                // Skips the comma after the last item, so [a, b] gives "a,b" and an empty list
                // gives "".
                if (x < source.Count - 1)
                {
                    val += ",";
                }
            }

            return val;
        }
    }
}
