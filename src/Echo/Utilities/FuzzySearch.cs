using System;
using System.Collections.Generic;
using UnityEngine;

namespace Echo.Utilities
{
    public static class FuzzySearch
    {
        /// <summary>
        /// Calculates the Levenshtein distance between two strings.
        /// </summary>
        /// <param name="a">The first string.</param>
        /// <param name="b">The second string.</param>
        /// <returns>The Levenshtein distance between the two strings.</returns>
        public static int LevenshteinDistance(string a, string b)
        {
            // Quick case handling
            if (string.IsNullOrEmpty(a)) return b.Length;
            // A null or empty b returns the full length of a; a null a with a null b throws on
            // b.Length.
            if (string.IsNullOrEmpty(b)) return a.Length;

            // Create a (a.Length + 1) x (b.Length + 1) matrix
            int[,] d = new int[a.Length + 1, b.Length + 1];

            // Initialize the first row and column of the matrix
            for (int i = 0; i <= a.Length; i++) d[i, 0] = i;
            for (int j = 0; j <= b.Length; j++) d[0, j] = j;

            // Calculate the Levenshtein distance
            for (int i = 1; i <= a.Length; i++)
            {
                for (int j = 1; j <= b.Length; j++)
                {
                    int cost = (a[i - 1] == b[j - 1]) ? 0 : 1;
                    // Each cell takes the cheapest of a deletion, an insertion or a substitution
                    // (free when the characters match). For example, "cat" to "cut" gives 1.
                    d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
                }
            }

            return d[a.Length, b.Length];
        }

        /// <summary>
        /// Searches for items in a list that are similar to the query using the Levenshtein distance.
        /// </summary>
        /// <param name="items">The list of items to search from.</param>
        /// <param name="query">The search query.</param>
        /// <param name="maxResults">The maximum number of results to return.</param>
        /// <param name="errorMargin">The maximum allowed Levenshtein distance for an item to be considered a match.</param>
        /// <param name="searchType">Whether to use the Auto Complete of the Fuzzy Search</param>
        /// <returns>An array of items that match the search criteria.</returns>
        public static string[] Search(List<string> items, string query, int maxResults, int errorMargin = 3, SearchType searchType = SearchType.AutoComplete)
        {
            // Quick case handling
            if (string.IsNullOrEmpty(query)) return items.ToArray();
            // The empty-query case is checked first, so an empty query returns every item even
            // when maxResults is zero.
            if (maxResults < 1) return Array.Empty<string>();

            // Get settings ready
            string lowerQuery = query.ToLower();
            // errorMargin is reused as a divisor, so the allowed distance grows with the query
            // length: a 9-letter query with the default 3 allows 3, and a 2-letter query still
            // allows 1. An errorMargin of zero throws DivideByZeroException.
            errorMargin = Math.Max(1, query.Length / errorMargin);

            // Buckets are keyed by distance, so reading Values in key order yields the closest
            // matches first. Items that tie keep their input order.
            SortedList<int, List<string>> purgedSafeZone = new SortedList<int, List<string>>(items.Count);

            foreach (string item in items)
            {
                // Do not auto complete things the user did not type in (i.e. Typing 'Hi' Matches with 'Hippo')
                if (searchType == SearchType.AutoComplete && query.Length > item.Length)
                {
                    continue;
                }

                int distance = GetDistanceBetweenItemAndQuery(item.ToLower(), lowerQuery);
                if (distance <= errorMargin)
                {
                    if (!purgedSafeZone.ContainsKey(distance))
                    {
                        purgedSafeZone[distance] = new List<string>();
                    }
                    purgedSafeZone[distance].Add(item);
                }
            }

            // Buckets are walked in ascending distance, stopping as soon as maxResults items have
            // been collected.
            List<string> result = new List<string>(maxResults);
            IList<List<string>> sortedItems = purgedSafeZone.Values;

            for (int i = 0; i < sortedItems.Count; i++)
            {
                for (int j = 0; j < sortedItems[i].Count; j++)
                {
                    result.Add(sortedItems[i][j]);
                    if (result.Count == maxResults)
                    {
                        return result.ToArray();
                    }
                }
            }

            return result.ToArray();
        }

        public static T[] Search<T>(List<T> items, string query, int maxResults, int errorMargin = 3, SearchType searchType = SearchType.AutoComplete) where T : UnityEngine.Object
        {
            // Quick case handling
            if (string.IsNullOrEmpty(query)) return items.ToArray();
            if (maxResults < 1) return Array.Empty<T>();

            // Get settings ready
            string lowerQuery = query.ToLower();
            // This is the same scaling of errorMargin as in the string overload, applied to the
            // object's name.
            errorMargin = Math.Max(1, query.Length / errorMargin);

            SortedList<int, List<T>> purgedSafeZone = new SortedList<int, List<T>>(items.Count);

            foreach (T item in items)
            {
                // Do not auto complete things the user did not type in (i.e. Typing 'Hi' Matches with 'Hippo')
                if (searchType == SearchType.AutoComplete && query.Length > item.name.Length)
                {
                    continue;
                }

                int distance = GetDistanceBetweenItemAndQuery(item.name.ToLower(), lowerQuery);
                if (distance <= errorMargin)
                {
                    if (!purgedSafeZone.ContainsKey(distance))
                    {
                        purgedSafeZone[distance] = new List<T>();
                    }
                    purgedSafeZone[distance].Add(item);
                }
            }

            List<T> result = new List<T>(maxResults);
            IList<List<T>> sortedItems = purgedSafeZone.Values;

            for (int i = 0; i < sortedItems.Count; i++)
            {
                for (int j = 0; j < sortedItems[i].Count; j++)
                {
                    result.Add(sortedItems[i][j]);
                    if (result.Count == maxResults)
                    {
                        return result.ToArray();
                    }
                }
            }

            return result.ToArray();

        }

        public static T[] Search<T>(T[] items, string query, int maxResults, int errorMargin = 3, SearchType searchType = SearchType.AutoComplete) where T : UnityEngine.Object
        {
            // Quick case handling
            if (string.IsNullOrEmpty(query)) return items;
            if (maxResults < 1) return Array.Empty<T>();

            // Get settings ready
            var lowerQuery = query.ToLower();
            errorMargin = Math.Max(1, query.Length / errorMargin);

            var purgedSafeZone = new SortedList<int, List<T>>(items.Length);

            foreach (T item in items)
            {
                // Do not auto complete things the user did not type in (i.e. Typing 'Hi' Matches with 'Hippo')
                if (searchType == SearchType.AutoComplete && query.Length > item.name.Length)
                {
                    continue;
                }

                var distance = GetDistanceBetweenItemAndQuery(item.name.ToLower(), lowerQuery);
                if (distance <= errorMargin)
                {
                    if (!purgedSafeZone.ContainsKey(distance))
                    {
                        purgedSafeZone[distance] = new List<T>();
                    }
                    purgedSafeZone[distance].Add(item);
                }
            }

            var result = new List<T>(maxResults);
            var sortedItems = purgedSafeZone.Values;

            for (var i = 0; i < sortedItems.Count; i++)
            {
                for (int j = 0; j < sortedItems[i].Count; j++)
                {
                    result.Add(sortedItems[i][j]);
                    if (result.Count == maxResults)
                    {
                        return result.ToArray();
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Exact matches rank 0 and prefix matches rank 1, ahead of any Levenshtein result. Both
        /// strings are expected to be lower-cased by the caller.
        /// </summary>
        private static int GetDistanceBetweenItemAndQuery(string item, string query)
        {
            if (item == query)
            {
                return 0;
            }

            if (item.StartsWith(query))
            {
                return 1;
            }

            return LevenshteinDistance(item, query);
        }
    }
}
