using System;

namespace Echo.Scenario
{
    public static class ConditionalOperatorUtility
    {
        /// <summary>
        /// Reads the "conditional" value of a relation's JSON ("AND" or "OR", in any case).
        /// </summary>
        public static ConditionalOperator ToConditionalOperator(this string value)
        {
            return Enum.Parse<ConditionalOperator>(value, true);
        }
    }
}
