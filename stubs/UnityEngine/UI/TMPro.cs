// Stand-in for TextMesh Pro (TMPro): texts and input fields as the viewer uses them.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516 }

    public class TMP_Text : MaskableGraphic, IShownValue
    {
        [SerializeField] private string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Vector4 margin { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        string IShownValue.ShownValue => m_Text;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ITextInput, IShownValue
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] private string m_Text = "";
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public float pointSize { get; set; } = 14f;
        public int lineLimit { get; set; }
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                if (m_TextComponent) m_TextComponent.text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
        public void ActivateInputField() => EventSystem.Select(gameObject);
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsInteractable()) ActivateInputField(); }
        void ITextInput.TypeText(string t) { text = t; m_OnEndEdit.Invoke(m_Text); }
        string IShownValue.ShownValue => m_Text;

        // Enter on the selected field submits it.
        private void Update()
        {
            // Enter here only raises onSubmit and leaves the field selected. In TextMesh Pro,
            // Enter on a single-line field also ends editing, which raises onEndEdit.
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                m_OnSubmit.Invoke(m_Text);
        }
    }
}
