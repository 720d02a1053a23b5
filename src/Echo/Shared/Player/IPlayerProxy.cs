using UnityEngine;

namespace Echo.Shared.Player
{
    /// <summary>
    /// The body that stands for the player in the scenario: the networked avatar in a team session,
    /// the standalone one otherwise.
    /// </summary>
    public interface IPlayerProxy
    {
        Transform Transform { get; }
        Transform Head { get; }
    }
}
