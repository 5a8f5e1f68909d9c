/*
 * Questionnaire slider that maps a horizontal pointer position over its shape's BoxCollider to a
 * value between Min and Max in whole steps of Step. It moves the Point shape along the collider to
 * match. Changes made through Value are sent to the object's components as OnSliderChange, while
 * ActualizeSlider repositions without sending.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using System.Linq;
using SuperPowerXML.Model;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.PoolingSystemNS;


namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class QuestionnaireSlider : QuestionnaireControl
    {
        public Shape Shape { get; set; }

        private float m_Min;
        /// <summary>
        /// Each setter of Min, Max and Step recomputes the step count.
        /// </summary>
        public float Min { get { return m_Min; } set { m_Min = value; ActualizeSteps(); } }

        private float m_Max;
        public float Max { get { return m_Max; } set { m_Max = value; ActualizeSteps(); } }

        private float m_Step = 1;
        public float Step { get { return m_Step; } set { m_Step = value; ActualizeSteps(); } }

        private Shape m_Point;
        public Shape Point { get { return m_Point; } set { m_Point = value; ActualizeSlider(Value); } }

        private float m_Value;
        /// <summary>
        /// Values outside Min..Max are ignored without error; an accepted value moves the point and
        /// is announced through OnSliderChange.
        /// </summary>
        public float Value { get { return m_Value; } set
            {
                if (value >= Min && value <= Max)
                {
                    m_Value = value;
                    this.SetValue((value - Min) / (Max - Min));
                    this.SendMessage("OnSliderChange", value, SendMessageOptions.DontRequireReceiver);
                }
            } 
        }

        /// <summary>
        /// Number of whole steps between Min and Max.
        /// </summary>
        private int Steps = 1;

        public override void Awake()
        {
            Shape = this.GetComponent<Shape>();
            if (Shape != null)
            {
                Debug.LogError("BackgroundSprite");
            }
            base.Awake();
        }

        public override void Initialize(PresentationBehaviourComponent component)
        {
            base.Initialize(component);

            Min = (component as QuestionnaireSliderControlComponent).Min;
            Max = (component as QuestionnaireSliderControlComponent).Max;
            Step = (component as QuestionnaireSliderControlComponent).Step;
            // Value is assigned last because its setter checks the range against the Min and Max
            // set just before.
            Value = (component as QuestionnaireSliderControlComponent).Actual;
        }

        public override void Drag(Vector2 delta)
        {
            this.UpdateInput();
        }

        public override void Press(bool isDown)
        {
            // A drag along the slider is no swipe of its slide.
            Singleton<PresentationControlsBehaviour>.Instance.SlideManager.SetCanSwipe(Shape.Slide.ID, !isDown);
        }

        public override void Click()
        {
            this.Click(false);
        }

        public override void Click(bool autoClick)
        {
            this.UpdateInput();
        }

        private void UpdateInput()
        {
            int mouseX = (int)UnityEngine.Input.mousePosition.x;
            Camera.main.WorldToScreenPoint(Shape.BoxCollider.transform.position);
            int minX = (int)Camera.main.WorldToScreenPoint(Shape.BoxCollider.transform.position - new Vector3(Shape.BoxCollider.size.x / 2f, 0, 0)).x;
            int maxX = (int)Camera.main.WorldToScreenPoint(Shape.BoxCollider.transform.position + new Vector3(Shape.BoxCollider.size.x / 2f, 0, 0)).x;

            // Fraction of the collider width left of the pointer, measured in screen pixels; it
            // falls below 0 or above 1 when the pointer is outside the edges.
            float actualValuePercentil = (mouseX - minX) / (float)(maxX - minX);

            float valuePerStep = 1f / Steps;
            // Truncates to a whole step and then clamps to 0..Steps: with Min 0, Max 10 and Step 2
            // there are 5 steps, so a fraction of 0.5 gives 0.5 / 0.2 = 2.5, step 2 and Value 4.
            int actualStep = (int)(actualValuePercentil / valuePerStep);
            actualStep = Mathf.Min(actualStep, Steps);
            actualStep = Mathf.Max(actualStep, 0);
            Value = Min + actualStep * Step;
        }

        public void ActualizeSlider(float value)
        {
            // Sets the value and point without the range check and without OnSliderChange, so
            // restoring a stored value does not send it back to the source.
            m_Value = value;
            this.SetValue((value - Min) / (Max - Min));
        }

        private void SetValue(float value)
        {
            if (Shape != null && Point != null)
            {
                // Maps the 0..1 fraction onto the collider: with centre x 5 and width 4, a
                // fraction of 0.25 puts the point at 3 + 4 * 0.25 = 4, keeping its y and z.
                float actualX = Shape.BoxCollider.transform.position.x - Shape.BoxCollider.size.x / 2f + Shape.BoxCollider.size.x * value;
                Point.transform.position = new Vector3(actualX, Point.transform.position.y, Point.transform.position.z);
            }
        }

        void ActualizeSteps()
        {
            // The count is truncated: Min 0, Max 10 and Step 3 give 3 steps, so the highest value
            // the pointer can reach is 9.
            Steps = (int)((Max - Min) / Step);
        }
    }
}
