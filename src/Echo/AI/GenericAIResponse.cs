namespace Echo.AI
{
    /// <summary>
    /// A stock line, with its text and the speech made from it.
    /// </summary>
    public struct GenericAIResponse
    {
        public GenericAIResponseType type;
        public RemoteAIResponse content;
    }
}
