using System;
using System.Collections.Specialized;

namespace DICOMLib
{
    internal static class Util
    {
        /// <summary>Number of dimensions of an array; 0 for null.</summary>
        public static int SafeArrayRank(Array array)
        {
            return array == null ? 0 : array.Rank;
        }

        /// <summary>Adds the item under key unless the key is already in the list.</summary>
        public static void AddItem(Parameter item, string key, OrderedDictionary list)
        {
            if (!list.Contains(key))
                list.Add(key, item);
        }
    }
}
