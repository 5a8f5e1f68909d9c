using CalraTo.Viewer.Cameras;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CalraTo.Viewer.Systems
{
    public class PresentationInputSystem : InputSystem 
    {
        [SerializeField]
        private ViewerUICamera m_UICamera;

        List<MouseButton> m_MouseButtons { get; set; }

        void Awake()
        {
            InitMouseButtons();
        }
        private void InitMouseButtons()
        {
            m_MouseButtons = new List<MouseButton>();
            for (int i = 0; i < 3; ++i)
            {
                m_MouseButtons.Add(new MouseButton() { ID = i });
            }
        }

        protected override void Start()
        {
            TargetCamera = Camera2D.Instance;
            UICamera = m_UICamera;
            base.Start();
        }

        public override void Proccess()
        {
            bool? isDoubleTouch = false;

            var lastMouseHit1 = TargetCamera?.LastMouseHit;
            GameObject go = lastMouseHit1 != null ? lastMouseHit1.Value.collider?.gameObject : null;

            var lastMouseHit = UICamera?.LastMouseHit ?? null;
            bool ignoreByUI = lastMouseHit != null ? lastMouseHit.Value.gameObject?.layer == LayerMask.NameToLayer("UI") : false;

            if (!ignoreByUI)
            {
                // Recognize input
                isDoubleTouch = m_GestureManager?.RecognizeGestures();
            }

            foreach (var button in m_MouseButtons)
            {
                if (Input.GetMouseButtonDown(button.ID))
                {
                    button.IsPressed = true;
                }
            }

            foreach (var button in m_MouseButtons)
            {
                if (Input.GetMouseButton(button.ID))
                {
                    if (!button.IsPressed)
                    {
                        button.IsPressed = true;

                    }
                }
            }

            foreach (var button in m_MouseButtons)
            {
                if (Input.GetMouseButtonUp(button.ID))
                {
                    button.IsPressed = false;

                    // Notify the hit object unless the UI was hit or a gesture was recognized
                    if (!ignoreByUI && go != null && (isDoubleTouch != null && isDoubleTouch == false))
                    {
                        Notify(go, "OnClick", null);
                    }
                }
            }
        }

    }

    public class MouseButton
    {
        public bool IsPressed { get; set; }

        public int ID { get; set; }
    }
}
