using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays its children out in rows of `columns` cells of cellSize, with spacing between them. The
/// cell size is left to its owner.
/// </summary>
public class FlexibleGridLayout : LayoutGroup
{
    public int columns = 2;
    public Vector2 cellSize;
    public Vector2 spacing;
}
