/*
 * Questionnaire text box. Awake hides the shape's raw image and places a TMP_InputField built from
 * the "QuestionnaireInputField" prefab over the shape's BoxCollider. Initialize then applies the
 * placeholder, font size and color from its QuestionnaireTextInputControlComponent. The font size
 * and color setters keep their value even while no field exists.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using System;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;
using TMPro;
using CalraTo.Viewer.Utils;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireTextInput : QuestionnaireControl
    {
        public TMP_InputField Input;
        private string m_DefaultText;

        private int m_FontSize = 18;
        private Color m_Color = Color.black;

        /// <summary>
        /// Without an Input the value is not stored at all; with one, the placeholder changes only
        /// while the field holds no text.
        /// </summary>
        public string DefaultText { get { return m_DefaultText; } set { if (Input != null) { m_DefaultText = value; if (string.IsNullOrEmpty(Input.text)) { Input.placeholder.GetComponent<TMP_Text>().text = m_DefaultText; } } } }
        public int FontSize
        {
            get { return m_FontSize; }
            set
            {
                m_FontSize = value;
                if (Input != null)
                {
                    Input.pointSize = m_FontSize;
                }
            }
        }
        public Color Color
        {
            get { return m_Color; }
            set
            {
                m_Color = value;
                if (Input)
                {
                    Input.textComponent.color = m_Color;
                }
            }
        }

        public override void Awake()
        {
            var shape = this.GetComponent<Shape>();

            if (shape != null)
            {
                var rawImage = shape.RawImage;
                if (rawImage != null)
                {
                    rawImage.enabled = false;
                }
                
                // Only the width and height of this rectangle are used by AddTextInput.
                var rectangle = new Rect(-shape.BoxCollider.size.x / 2f, shape.BoxCollider.size.y / 2f, shape.BoxCollider.size.x, shape.BoxCollider.size.y);

                // The line limit is computed with font size 18; a FontSize set later does not
                // change it.
                AddTextInput(shape.gameObject, rectangle, 18, this.DefaultText);
            }
            base.Awake();
        }

        public override void Initialize(PresentationBehaviourComponent component)
        {
            base.Initialize(component);

            if(Input == null)
            {
                // Builds the field if Awake did not create it, such as when no Shape was present
                // at that time.
                this.Awake();
            }

            // Text is cleared before DefaultText so the setter sees an empty field and shows the
            // placeholder.
            this.Input.text = null;
            this.DefaultText = (component as QuestionnaireTextInputControlComponent).Placeholder;
            this.FontSize = (component as QuestionnaireTextInputControlComponent).FontSize;
            this.Color = (component as QuestionnaireTextInputControlComponent).Color;
            
        }

        private void AddTextInput(GameObject owner, Rect rectangle, int fontSize, string emptyContent)
        {
            GameObject inputPrefab = Singleton<ResourcesManager>.Instance.GetPrefab("QuestionnaireInputField");
            if (inputPrefab == null)
            {
                Debug.LogError("Cannot load input field prefab.");
                return;
            }

            GameObject input = UnityEngine.Object.Instantiate(inputPrefab);
            var inputTransform = input.GetComponent<RectTransform>();
            // SetParent keeps the world position, so local position, anchor, scale and size are
            // reset below to centre the field on the owner at the collider size.
            inputTransform.SetParent(owner.transform);

            // The prefab must carry a BoxCollider, which is sized to the rectangle.
            input.GetComponent<BoxCollider>().size = new UnityEngine.Vector3(rectangle.width, rectangle.height, -1);

            this.Input = input.GetComponent<TMP_InputField>();
            // Rounds the height over 1.3 times the font size: height 100 with font 18 gives 100 /
            // 23.4, about 4.27, so 4 lines; a height up to about 11.7 rounds to 0 and is raised to
            // 1.
            var lines = System.Convert.ToInt32(rectangle.height / (fontSize * 1.3f));
            lines = lines < 1 ? 1 : lines;
            this.Input.lineLimit = lines;

            inputTransform.localPosition = Vector3.zero;
            inputTransform.anchoredPosition = Vector3.zero;
            inputTransform.localScale = Vector3.one;
            inputTransform.sizeDelta = new Vector2(rectangle.width, rectangle.height);
            Input.textComponent.margin = Vector4.zero;
            // A multi-line field aligns text to the top left, a single-line one to the left.
            Input.textComponent.alignment = lines > 1 ? TextAlignmentOptions.TopLeft : TextAlignmentOptions.Left;
        }
    }
}
