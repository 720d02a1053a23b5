/*
 * Two kinds of chat user: the player or an AI character.
 */
namespace Echo.AI
{
    public enum ChatUserType
    {
        PLAYER,
        AI,
    }
}
