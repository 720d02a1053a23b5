/*
 * Builds the environment tiles of a scroll-view grid from model data. It pads the grid with empty
 * placeholder tiles and sizes cell height so that fullListCount divided by columns rows fill the
 * viewport. Every real tile gets a thumbnail, falling back to a default sprite, and joins the
 * ToggleGroup on this object. The ToggleGroup is fetched once and cached. Callers get the first
 * real tile as the default, or look a tile up by model identifier.
 */
using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.My.UI
{
    public class EnvironmentList : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private int fullListCount = 6;

        [Header("Prefabs")]
        [SerializeField] private GameObject _environmentTilePrefab;
        [SerializeField] private GameObject _emptyEnvironmentTilePrefab;

        [SerializeField] private Sprite _defaultEnvironmentThumbnail;

        [Header("UI Components")]
        [SerializeField] private ScrollRect _environmentListScrollview;

        private RectTransform _scrollViewRect;
        private FlexibleGridLayout _scrollViewLayout;

        /// <summary>
        /// Overwritten by CalculateScenarioTileSize once the scroll view references exist.
        /// </summary>
        private float _environmentTileSize = 276;
        /// <summary>
        /// Holds every instantiated object, placeholders included, while _tiles below holds only
        /// real EnvironmentTile components.
        /// </summary>
        private List<GameObject> _environmentTilesList = new List<GameObject>();
        private readonly List<EnvironmentTile> _tiles = new();

        private Optional<ToggleGroup> _toggleGroup;

        private ToggleGroup ToggleGroup
        {
            get
            {
                if (!_toggleGroup.HasValue)
                {
                    _toggleGroup = GetComponent<ToggleGroup>();
                }
                return _toggleGroup.Value;
            }
        }

        private void Awake()
        {
            _scrollViewRect = _environmentListScrollview.GetComponent<RectTransform>();
            _scrollViewLayout = _environmentListScrollview.content.GetComponent<FlexibleGridLayout>();
        }

        public EnvironmentTile GetDefaultTile()
        {
            // This is the tile of data[0] from the last load, and it throws when no model was
            // loaded.
            return _tiles[0];
        }

        public void LoadTilesFromData(ModelData[] data)
        {
            ClearTileList();

            for (int i = 0; i < data.Length; i++)
            {
                ModelData model = data[i];

                GameObject tileObject = Instantiate(_environmentTilePrefab, _environmentListScrollview.content);
                EnvironmentTile tile = tileObject.GetComponent<EnvironmentTile>();

                Texture2D icon = MyEcho.images.GetTexture(model.modelContent.imageFileName);
                Sprite thumbnail = (icon == null) ? _defaultEnvironmentThumbnail : icon.TextureToSprite();

                tile.SetData(model);
                tile.SetThumbnail(thumbnail);
                tileObject.GetComponent<Toggle>().group = ToggleGroup;
                _environmentTilesList.Add(tileObject);
                _tiles.Add(tile);
            }

            // With fullListCount 6, four models get two placeholders. Seven models get one
            // placeholder to make eight, and eight models get none. Padding an odd count keeps the
            // total even.
            if (data.Length < fullListCount)
            {
                LoadEmptyTiles(fullListCount - data.Length);
            }
            else if (data.Length % 2 == 1)
            {
                LoadEmptyTiles(1);
            }
        }

        private void ClearTileList()
        {
            foreach (Transform child in _environmentListScrollview.content)
            {
                Destroy(child.gameObject);
            }
            _environmentTilesList.Clear();
        }

        private void LoadEmptyTiles(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                GameObject tileObject = Instantiate(_emptyEnvironmentTilePrefab, _environmentListScrollview.content);
                _environmentTilesList.Add(tileObject);
            }

            CalculateScenarioTileSize();
        }

        private void OnEnable()
        {
            CalculateScenarioTileSize();
        }

        // Function is automatically called by Unity when the Rect Transform is changed
        private void OnRectTransformDimensionsChange()
        {
            CalculateScenarioTileSize();
        }

        private void CalculateScenarioTileSize()
        {
            // Guards calls that arrive before Awake has assigned the references, such as a
            // dimension change during setup.
            if (_scrollViewRect == null || _scrollViewLayout == null)
            {
                return;
            }

            float height = _scrollViewRect.rect.height;
            float spacing = _scrollViewLayout.spacing.y;
            int columns = _scrollViewLayout.columns;
            // fullListCount / columns is integer division giving the row count. With 6 and 2
            // columns that is 3 rows and 2 gaps, so a height of 900 with spacing 12 gives (900 -
            // 24) / 3 = 292 per cell. With 4 columns it gives 1 row and no gap, and 0 columns
            // throws.
            float heightSizeBetweenTiles = spacing * ((fullListCount / columns) - 1);

            _environmentTileSize = (height - heightSizeBetweenTiles) / (fullListCount / columns);
            _scrollViewLayout.cellSize = new Vector2(_scrollViewLayout.cellSize.x, _environmentTileSize);
        }

        /// <summary>
        /// A linear scan that returns the first real tile whose model identifier matches exactly.
        /// It returns null when none does, and placeholders are never returned.
        /// </summary>
        public EnvironmentTile GetTileForModel(string modelIdentifier)
        {
            foreach (EnvironmentTile tile in _tiles)
            {
                if (tile.Data.modelIdentifier == modelIdentifier)
                {
                    return tile;
                }
            }
            return null;
        }
    }
}
