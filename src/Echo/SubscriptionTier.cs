namespace Echo
{
    /// <summary>
    /// Whom a scenario is made for: one person's My Echo, or an organisation.
    /// </summary>
    public enum SubscriptionTier
    {
        ORGANIZATION,
        INDIVIDUAL,
    }
}
