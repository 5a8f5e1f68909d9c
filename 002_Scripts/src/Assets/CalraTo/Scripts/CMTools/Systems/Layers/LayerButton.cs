using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.XR.EventSystem.Layers
{
    /// <summary>
    /// Button component for throwing event in order to change layer of object.
    /// </summary>
    public class LayerButton : MonoBehaviour
    {
        /// <summary>
        /// Identependent ID of registered layer.
        /// </summary>
        public int LayerId;

        /// <summary>
        /// OnClick method, which use handling thrown event ID, which LayerId of argumnent is defined accordingly.
        /// </summary>
        public virtual void Start()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                // The sender is null. Every enabled Layer whose LayerId matches flips its own
                // state, so several layers can share one button.
                XrEventManager.Instance.ThrownEvent(null, new XrEventArgs() { EventID = XrEventIdDefinition.ShowLayer, LayerID = LayerId });
            });
        }
    }
    /// <summary>
    /// Special version of LayerButton with exception for more than one layer.
    /// </summary>
    public class LayerGroupButton : LayerButton
    {

        public bool TurnedOnAtStart;

        private bool m_ForceOn = true;

        public override void Start()
        {
            // Starts opposite to TurnedOnAtStart so the first click moves the layer away from its
            // start state. For example, true sends Bool=false (off), then true, then false.
            m_ForceOn = !TurnedOnAtStart;
            GetComponent<Button>().onClick.AddListener(() =>
            {
                XrEventManager.Instance.ThrownEvent(null, new XrEventArgs() { EventID = XrEventIdDefinition.ShowLayerForced, LayerID = LayerId, Bool = m_ForceOn });
                m_ForceOn = !m_ForceOn;
            });
        }
    }
}
