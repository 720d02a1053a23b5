/*
 * Looks up an AI character's configuration in a serialized character set and returns its sprite as
 * a texture, with display data in an out parameter. When the type is missing, it logs a warning
 * and falls back to a default sprite.
 */
using Echo.AI;
using Echo.Create.UI;
using Echo.Shared;
using UnityEngine;

namespace Echo {

    /// <summary>
    /// Component that deals with pre-configured UI elements for easy setup. Can be used as an alternative to
    /// runtime UI count generation. 
    /// </summary>
    public class DataEntryManager : MonoBehaviour {

        [Header("AI Characters")]
        [SerializeField]
        private Sprite _defaultCharacterIcon;

        [SerializeField]
        private AICharacterSet _characters;
        
        public Texture2D GetCharacterIconData(AICharacterType characterType, out AICharacterIcon data)
        {
            // Reset first so callers get the default value when the lookup fails; check data
            // before using it.
            data = default;
            if (!_characters.TryGetConfiguration(characterType, out var configuration))
            {
                Debug.LogWarning($"Could not find character icon for type {characterType}. " +
                                 $"Make sure to add it to the character set.");
                return TextureUtility.SpriteToTexture(_defaultCharacterIcon);
            }
            
            data = new AICharacterIcon
            {
                displayName = configuration.displayName,
                type = characterType,
                icon = configuration.sprite
            };
            return TextureUtility.SpriteToTexture(configuration.sprite);
        }
    }
}
