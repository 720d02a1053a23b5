/*
 * Keeps one tile per interactable identifier under the content transform and, instead of
 * rebuilding them, shows or hides them by a set of identifiers. ClearCachedEntries has to run
 * before a list is loaded again, because AddTileEntry only adds tiles; Show creates no new
 * instances.
 */
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    /// <summary>
    /// Tiles of the organisation's interactables, made once per list load; the info panel shows
    /// those of the selected scenario.
    /// </summary>
    public class CreateScenarioInteractablesList : MonoBehaviour
    {
        [SerializeField] private GameObject _tilePrefab;
        [SerializeField] private Transform _content;

        private readonly Dictionary<string, GameObject> _tiles = new Dictionary<string, GameObject>();

        public void ClearCachedEntries()
        {
            foreach (GameObject tile in _tiles.Values)
            {
                Destroy(tile);
            }
            _tiles.Clear();
        }

        public void AddTileEntry(InteractableData data, Texture2D thumbnail)
        {
            GameObject tile = Instantiate(_tilePrefab, _content);
            tile.GetComponentInChildren<TMP_Text>(true).text = data.interactableContent.title;
            tile.GetComponentInChildren<RawImage>(true).texture = thumbnail;
            _tiles[data.interactableIdentifier] = tile;
        }

        public void Show(IEnumerable<InteractableData> interactables)
        {
            // Hashing the identifiers once makes each tile's check a set lookup; a tile whose
            // identifier is not in the set is hidden, not destroyed, so it can be shown again
            // later.
            HashSet<string> shown = interactables.Select(i => i.interactableIdentifier).ToHashSet();
            foreach (KeyValuePair<string, GameObject> tile in _tiles)
            {
                tile.Value.SetActive(shown.Contains(tile.Key));
            }
        }
    }
}
