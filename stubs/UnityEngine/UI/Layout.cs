// Stand-in for UnityEngine.UI layout and scrolling: ScrollRect, LayoutGroup, VerticalLayoutGroup and LayoutElement keep the values their callers set (no layout pass runs here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;

        /// <summary>(0, 1) is the top left of the scrolled content.</summary>
        public Vector2 normalizedPosition { get; set; }

        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => normalizedPosition = new Vector2(normalizedPosition.x, value);
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : UIBehaviour
    {
        public float spacing;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight = -1f;
        public float preferredHeight = -1f;
    }
}
