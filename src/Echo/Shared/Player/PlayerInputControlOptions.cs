using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// The settings of the desktop player's input, which other systems may swap for a while.
    /// </summary>
    [Serializable]
    public class PlayerInputControlOptions
    {
        [Tooltip("Opens and closes the main menu.")]
        public InputActionProperty menuAction;
        [Tooltip("Whether the player can select and use interactables with the crosshair.")]
        public bool enableInteraction = true;
        [Tooltip("Walking speed in metres per second.")]
        public float movementSpeed = 2f;
        [Tooltip("Degrees turned per pixel the mouse moves.")]
        public float lookSensitivity = 0.2f;
    }
}
