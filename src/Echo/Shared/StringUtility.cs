using System;

namespace Echo.Shared
{
    public static class StringUtility
    {
        /// <summary>
        /// Compares dotted versions part by part; missing parts count as 0, so "1.2" equals
        /// "1.2.0". Parts that are not numbers are compared as text.
        /// </summary>
        public static bool AreEqualVersions(string a, string b)
        {
            string[] partsA = (a ?? string.Empty).Trim().Split('.');
            string[] partsB = (b ?? string.Empty).Trim().Split('.');
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                string partA = i < partsA.Length ? partsA[i] : "0";
                string partB = i < partsB.Length ? partsB[i] : "0";
                bool numbers = int.TryParse(partA, out int numberA) & int.TryParse(partB, out int numberB);
                if (numbers ? numberA != numberB : partA != partB)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
