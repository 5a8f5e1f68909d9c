/*
 * Switches a group of UnityEvents per layer id in response to layer events broadcast through
 * XrEventManager. Start fires either OnEvents or OffEvents depending on TurnedOnAtStart, and
 * m_IsLayerOn then tracks which set fired last. ShowLayer flips that state, ShowLayerForced sets
 * it from the Bool argument, and InvokeOnEvents and InvokeOffEvents do the same from inspector
 * wiring. The component listens only while it is enabled.
 */
using CalraTo.XR.EventSystem;
using UnityEngine;
using UnityEngine.Events;

namespace CalraTo.XR.EventSystem.Layers
{
    public class Layer : MonoBehaviour
    {
        public int LayerId;

        public UnityEvent OnEvents;
        public UnityEvent OffEvents;

        public bool TurnedOnAtStart;
        /// <summary>
        /// Kept in step with every Invoke so that a later ShowLayer toggle picks the opposite set.
        /// </summary>
        private bool m_IsLayerOn;

        private void Start()
        {
            if (TurnedOnAtStart)
            {
                OnEvents.Invoke();
                m_IsLayerOn = true;
            }
            else
            {
                OffEvents.Invoke();
                m_IsLayerOn = false;
            }
        }


        private void ShowLayer(XrEventArgs param)
        {
            // Events for other ids are ignored, and several Layer components that share one id all
            // respond.
            if (param.LayerID == LayerId)
            {
                if (m_IsLayerOn)
                {
                    OffEvents.Invoke();
                    m_IsLayerOn = false;
                }
                else
                {
                    OnEvents.Invoke();
                    m_IsLayerOn = true;
                }
            }
        }

        private void ShowLayerForced(XrEventArgs param)
        {
            if (param.LayerID == LayerId)
            {
                // LayerGroupButton sends this, alternating Bool on each click.
                if (param.Bool == false)
                {
                    OffEvents.Invoke();
                    m_IsLayerOn = false;
                }
                else
                {
                    OnEvents.Invoke();
                    m_IsLayerOn = true;
                }
            }
        }

        public void InvokeOnEvents()
        {
            OnEvents.Invoke();
            m_IsLayerOn = true;
        }

        public void InvokeOffEvents()
        {
            OffEvents.Invoke();
            m_IsLayerOn = false;
        }

        public void HandleOnEventThrowed(IEventThrower sender, XrEventArgs eventArgs)
        {
            if (eventArgs.EventID == XrEventIdDefinition.ShowLayer)
            {
                ShowLayer(eventArgs);
            }

            if (eventArgs.EventID == XrEventIdDefinition.ShowLayerForced)
            {
                ShowLayerForced(eventArgs);
            }
        }

        void OnEnable()
        {
            // OnEnable runs before Start, so a layer can handle an event before its initial
            // Invoke.
            XrEventManager.OnXrEventThrowed += HandleOnEventThrowed;
        }
        void OnDisable()
        {
            XrEventManager.OnXrEventThrowed -= HandleOnEventThrowed;
        }

    }
}
