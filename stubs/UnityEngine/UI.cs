// Stand-in for Unity UI (uGUI): RectTransform, Canvas, CanvasGroup, Button, Slider, Image,
// ScrollRect, the layout groups, ContentSizeFitter and LayoutUtility. They store and return values
// and fire their events as Unity does; there is no layout engine and nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        /// <summary>
        /// This rect is built from sizeDelta and pivot alone; the default 100x100 size with pivot
        /// 0.5 gives x = -50, y = -50. Unity also adds the parent's size times (anchorMax -
        /// anchorMin), so stretched anchors give a larger rect there.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// This is empty here, whereas Unity's version runs the pending canvas and layout rebuilds.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
    }
}

namespace UnityEngine.UI
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        private float minValueField, maxValueField = 1f, valueField;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing wholeNumbers here leaves the current value as it is, whereas Unity's setter
        /// re-applies the value and rounds it when the flag is turned on.
        /// </summary>
        public bool wholeNumbers { get; set; }

        public float minValue { get => minValueField; set { if (minValueField != value) { minValueField = value; Set(valueField, true); } } }
        public float maxValue { get => maxValueField; set { if (maxValueField != value) { maxValueField = value; Set(valueField, true); } } }
        public float value { get => valueField; set => Set(value, true); }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) clamped = Mathf.Round(clamped);
            if (valueField == clamped) return;
            valueField = clamped;
            if (sendCallback) onValueChanged.Invoke(clamped);
        }
    }

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool vertical { get; set; } = true;
        public bool horizontal { get; set; } = true;
        /// <summary>
        /// This is only a stored number here. In Unity it is derived from the content and viewport
        /// bounds, and setting it moves the content.
        /// </summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }

    /// <summary>Reads a LayoutElement's values where there is one; there is no layout engine.</summary>
    public static class LayoutUtility
    {
        private static float Get(RectTransform rect, Func<LayoutElement, float> read) =>
            rect != null && rect.GetComponent<LayoutElement>() is LayoutElement e ? Mathf.Max(0f, read(e)) : 0f;
        public static float GetMinWidth(RectTransform rect) => Get(rect, e => e.minWidth);
        public static float GetMinHeight(RectTransform rect) => Get(rect, e => e.minHeight);
        public static float GetPreferredWidth(RectTransform rect) => Get(rect, e => e.preferredWidth);
        public static float GetPreferredHeight(RectTransform rect) => Get(rect, e => e.preferredHeight);
        public static float GetFlexibleWidth(RectTransform rect) => Get(rect, e => e.flexibleWidth);
        public static float GetFlexibleHeight(RectTransform rect) => Get(rect, e => e.flexibleHeight);
    }
}

namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
