// Stand-in for the engine's UI types (UnityEngine, UnityEngine.UI): graphics, images, text, buttons, canvas groups.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasRenderer : Component { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
    }

    public class Font : Object { }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public class Graphic : Behaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        public Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Filled }
        public enum FillMethod { Horizontal, Vertical, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }

        public Sprite sprite;
        /// <summary>
        /// Filled is the only value here and so the default, while Unity's Image has more types and
        /// starts as Simple.
        /// </summary>
        public Type type;
        public FillMethod fillMethod = FillMethod.Radial360;
        public int fillOrigin;
        [SerializeField] private float m_FillAmount = 1;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic { public Texture texture; }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
    }

    public class Selectable : MonoBehaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Mask : MonoBehaviour { public bool showMaskGraphic = true; }

    public class GridLayoutGroup : MonoBehaviour { }
}
