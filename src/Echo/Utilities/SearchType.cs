namespace Echo.Utilities
{
    /// <summary>
    /// How FuzzySearch matches: AutoComplete skips items shorter than the query, Fuzzy keeps them.
    /// </summary>
    public enum SearchType
    {
        AutoComplete,
        Fuzzy,
    }
}
