/*
 * The states an AI character can be in as to its conversation.
 */
namespace Echo.AI
{
    public enum AICharacterState
    {
        IDLE,
        IN_CONVERSATION,
        ENDING_CONVERSATION,
        STOPPED,
    }
}
