namespace Echo.AI
{
    /// <summary>
    /// Which interactables an AI character knows about.
    /// </summary>
    public enum InteractableKnowledgeType
    {
        SCENARIO,
        MODEL,
        ALL,
    }
}
