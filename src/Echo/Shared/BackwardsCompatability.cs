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
    }
}
