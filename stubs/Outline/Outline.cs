// Stand-in for the Quick Outline asset's Outline component (global namespace): the highlight settings it draws the object's outline with.
using UnityEngine;

public class Outline : MonoBehaviour
{
    public enum Mode { OutlineAll }

    public Mode OutlineMode { get; set; }

    public Color OutlineColor { get; set; } = Color.white;

    public float OutlineWidth { get; set; } = 2f;
}
