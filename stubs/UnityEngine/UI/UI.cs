// Stand-in for the Unity engine: UnityEngine.UI (values and events real, drawing plain).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour { }
    public class CanvasRenderer : Component { }
}

namespace UnityEngine.UI
{

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        public Color color { get => m_Color; set => m_Color = value; }
        private static Material s_DefaultMaterial;
        // As Unity: with no material set, the graphic draws with the UI default material.
        public virtual Material material { get => m_Material ?? (s_DefaultMaterial ??= new Material(Shader.Find("UI/Default"))); set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic, IShownValue
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_FontSize = 14;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        // No font is rendered: a character is taken as half the font size wide, a line as 1.2 of it high.
        public float preferredWidth => m_Text.Split('\n').Max(l => l.Length) * m_FontSize * 0.5f;
        public float preferredHeight => m_Text.Split('\n').Length * m_FontSize * 1.2f;
        string IShownValue.ShownValue => m_Text;
    }

    public class Image : MaskableGraphic, IShownValue
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public override Texture mainTexture => m_Sprite?.texture;
        // What the eye would see: the sprite's picture, a tint other than white, a partial fill.
        string IShownValue.ShownValue
        {
            get
            {
                Color32 c = color;
                var shown = new List<string>();
                if (m_Sprite?.texture != null) shown.Add($"sprite {m_Sprite.texture.width}x{m_Sprite.texture.height}");
                if (color != Color.white) shown.Add($"#{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}");
                if (m_FillAmount < 1f) shown.Add($"fill {m_FillAmount:0%}");
                return shown.Count == 0 ? null : string.Join(", ", shown);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0, 0, 1, 1);
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        /// <summary>
        /// With neither texture set, this stub gives null, while Unity falls back to its white
        /// texture.
        /// </summary>
        public override Texture mainTexture => m_Texture ?? material?.mainTexture;
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Image image => GetComponent<Image>();
        internal bool IsInteractable() => m_Interactable && isActiveAndEnabled;

        // Navigation down: the next interactable selectable after this one in hierarchy order.
        public Selectable FindSelectableOnDown()
        {
            // Unity picks the next selectable from its navigation settings and the on-screen
            // positions of the selectables. This stub uses hierarchy order instead.
            var all = transform.root.gameObject.GetComponentsInChildren<Selectable>();
            return all.Skip(Array.IndexOf(all, this) + 1).FirstOrDefault(s => s.IsInteractable());
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>
        /// eventData is ignored, so a click with any pointer button invokes onClick here, while
        /// Unity reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) m_OnClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, IShownValue
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        /// <summary>
        /// Any pointer button toggles here, while Unity reacts only to the left button and also
        /// applies the rules of a toggle group.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) isOn = !isOn; }
        string IShownValue.ShownValue => m_IsOn ? "on" : "off";
    }

    public class Slider : Selectable, IShownValue
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_Value, m_MinValue, m_MaxValue = 1f;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set => m_MinValue = value; }
        public float maxValue { get => m_MaxValue; set => m_MaxValue = value; }
        public float value
        {
            get => m_Value;
            set { var v = Mathf.Clamp(value, m_MinValue, m_MaxValue); if (v == m_Value) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
        string IShownValue.ShownValue => m_Value.ToString();
    }

    public class InputField : Selectable, IPointerClickHandler, ITextInput, IShownValue
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] private string m_Text = "";
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public Color caretColor { get; set; }
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                // The text is not checked against the content type here, while Unity drops
                // characters the validation for that type rejects.
                if (m_TextComponent) m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', value.Length) : value;
                m_OnValueChanged.Invoke(value);
            }
        }
        public void ActivateInputField() => EventSystem.Select(gameObject);
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) ActivateInputField(); }
        void ITextInput.TypeText(string t) { text = t; m_OnEndEdit.Invoke(m_Text); }
        string IShownValue.ShownValue => m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
    }

    public class Dropdown : Selectable, ITextInput, IShownValue
    {
        [Serializable] public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set => m_Options = value; }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public int value
        {
            get => m_Value;
            set { var v = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1)); if (v == m_Value) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
        public void AddOptions(List<string> list) => m_Options.AddRange(list.Select(s => new OptionData(s)));
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        void ITextInput.TypeText(string t) { int i = m_Options.FindIndex(o => o.text == t); if (i >= 0) value = i; }
        string IShownValue.ShownValue => m_Value < m_Options.Count ? m_Options[m_Value].text : "";
    }

    /// <summary>
    /// These fitters, the scaler and the grid only keep their settings in this stub, with nothing
    /// resized, scaled or laid out. In Unity they set the sizes and positions of RectTransforms.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour { }
    public class AspectRatioFitter : UIBehaviour { public float aspectRatio { get; set; } = 1f; }
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public Vector2 spacing { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
    }
}
