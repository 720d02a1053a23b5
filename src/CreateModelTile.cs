using Echo.Create.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateModelTile : MonoBehaviour
{
    [Header("Tile Components")]
    public TMP_Text modelTitle;
    public RawImage modelThumbnail;
    public Toggle modelToggle;

    [Header("Model Data")]
    [SerializeField] private ModelEntry _modelEntryData;

    private AddScenarioWizard _wizard;

    /// <summary>
    /// Initialize wizard reference.
    /// </summary>
    private void OnEnable()
    {
        // Looked up on every enable, so a tile moved under a different wizard uses that wizard.
        _wizard = GetComponentInParent<AddScenarioWizard>();
    }


    /// <summary>
    /// Sets up the tile's GameObject with title, image and other data, from the respective downloaded model.
    /// </summary>
    /// <param name="entryData">Entry data with all the information about the respective model.</param>
    public void SetTileData(ModelEntry entryData)
    {
        _modelEntryData = entryData;

        // Title and thumbnail are copied once, so later changes to the entry are not reflected on
        // the tile.
        modelTitle.text = _modelEntryData.data.modelContent.title;
        modelThumbnail.texture = _modelEntryData.thumbnail;
    }


    public void SetTileSize(float height)
    {
        // Requires a LayoutElement on the same GameObject.
        GetComponent<LayoutElement>().preferredHeight = height;
    }


    /// <summary>
    /// Responsible for caching toggle value & updating selected model.
    /// </summary>
    /// <param name="selected">toggle value.</param>
    public void SelectModel(bool selected)
    {
        // Only selection updates the wizard. Deselecting a tile leaves the previously chosen model
        // in place.
        if (selected)
            _wizard.UpdateScenarioModel(_modelEntryData.data.modelIdentifier);
    }
}
