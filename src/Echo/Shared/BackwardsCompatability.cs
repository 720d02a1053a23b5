using System.Collections.Generic;
using System.Linq;

namespace Echo.Shared
{
    public static class BackwardsCompatability
    {
        public static bool IsNullOrEmpty<T>(IEnumerable<T> collection)
        {
            return collection == null || !collection.Any();
        }

        /// <summary>
        /// A copy of the list, or an empty list for data saved before the list existed.
        /// </summary>
        public static List<T> GetEmptyOrDuplicateList<T>(List<T> list)
        {
            return list == null ? new List<T>() : new List<T>(list);
        }
    }
}
