namespace Echo.AI
{
    /// <summary>
    /// The avatars an AI character can have.
    /// </summary>
    public enum AICharacterType
    {
        Female_Casual_0185,
        Male_Casual_0103,
        Female_Business_0211,
        Male_Business_0148,
    }
}
