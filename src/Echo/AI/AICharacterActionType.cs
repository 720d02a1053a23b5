using System;

namespace Echo.AI
{
    /// <summary>
    /// The actions a character may take on an interactable its reply names.
    /// </summary>
    [Flags]
    public enum AICharacterActionType
    {
        NONE = 0,
        POINT = 1,
        HIGHLIGHT = 2,
        EXPLAIN = 4,
    }
}
