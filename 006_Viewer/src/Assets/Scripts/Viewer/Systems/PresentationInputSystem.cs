/*
 * Reads the latest raycast hits from the 2D target camera and the UI camera each frame. It sends
 * OnHover, OnPress, OnDrag, OnClick and OnKey messages to the hit or selected object. Proccess
 * runs hover, press, drag, release and key handling in that order, then stores the mouse position
 * for the next frame's drag delta.
 */
using CalraTo.Viewer.Cameras;
using System;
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

        // The object under the pointer (hover) and the one pressed last (drag, keys).
        private GameObject m_HoveredGO;
        private GameObject m_SelectedGO;
        private Vector3 m_LastMousePosition;
        /// <summary>
        /// Every KeyCode is cached once and scanned each frame while an object is selected.
        /// </summary>
        private static readonly KeyCode[] s_KeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        void Awake()
        {
            InitMouseButtons();
        }
        private void InitMouseButtons()
        {
            m_MouseButtons = new List<MouseButton>();
            // Buttons 0 to 2 match Unity's mouse button indices.
            for (int i = 0; i < 3; ++i)
            {
                m_MouseButtons.Add(new MouseButton() { ID = i });
            }
        }

        protected override void Start()
        {
            // Set before base Start so the base class finds a camera and initializes.
            TargetCamera = Camera2D.Instance;
            UICamera = m_UICamera;
            base.Start();
        }

        public override void Proccess()
        {
            // Stays false while the UI blocks gestures. It becomes null when there is no gesture
            // manager.
            bool? isDoubleTouch = false;

            var lastTargetHit = TargetCamera?.LastMouseHit;
            GameObject go = lastTargetHit != null ? lastTargetHit.Value.collider?.gameObject : null;

            var lastUIHit = UICamera?.LastMouseHit ?? null;
            // True only when the UI hit is on the "UI" layer. That blocks gestures, selection and
            // clicks, but not hover.
            bool ignoreByUI = lastUIHit != null ? lastUIHit.Value.gameObject?.layer == LayerMask.NameToLayer("UI") : false;

            if (!ignoreByUI)
            {
                // Recognize input
                isDoubleTouch = m_GestureManager?.RecognizeGestures();
            }

            if (go != m_HoveredGO)
            {
                // The old object gets OnHover false before the new one gets true.
                Notify(m_HoveredGO, "OnHover", false);
                Notify(go, "OnHover", true);
                m_HoveredGO = go;
            }

            foreach (var button in m_MouseButtons)
            {
                if (Input.GetMouseButtonDown(button.ID))
                {
                    button.IsPressed = true;

                    if (!ignoreByUI && go != null)
                    {
                        // The selection is not cleared on release. It stays the drag and key
                        // target until a later press on a hit object replaces it.
                        m_SelectedGO = go;
                        Notify(go, "OnPress", true);
                    }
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

                    // The press frame is skipped, and the delta is in screen pixels since the last
                    // frame. From (100,200) to (110,195) sends (10,-5).
                    if (m_SelectedGO != null && !Input.GetMouseButtonDown(button.ID) && Input.mousePosition != m_LastMousePosition)
                    {
                        Notify(m_SelectedGO, "OnDrag", (Vector2)(Input.mousePosition - m_LastMousePosition));
                    }
                }
            }

            foreach (var button in m_MouseButtons)
            {
                if (Input.GetMouseButtonUp(button.ID))
                {
                    button.IsPressed = false;
                    // Sent to the selected object even if the pointer has left it.
                    Notify(m_SelectedGO, "OnPress", false);

                    // Notify the hit object unless the UI was hit or a gesture was recognized
                    if (!ignoreByUI && go != null && (isDoubleTouch != null && isDoubleTouch == false))
                    {
                        // A null result, which means no gesture manager, also suppresses the
                        // click.
                        Notify(go, "OnClick", null);
                    }
                }
            }

            if (m_SelectedGO != null)
            {
                foreach (var key in s_KeyCodes)
                {
                    if (Input.GetKeyDown(key))
                    {
                        Notify(m_SelectedGO, "OnKey", key);
                    }
                }
            }

            m_LastMousePosition = Input.mousePosition;
        }

    }

    public class MouseButton
    {
        public bool IsPressed { get; set; }

        public int ID { get; set; }
    }
}
