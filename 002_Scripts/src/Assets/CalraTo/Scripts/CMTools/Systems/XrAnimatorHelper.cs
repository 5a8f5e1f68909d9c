/*
 * Sets or flips boolean parameters on the sibling Animator, but only while the current state of
 * the chosen layer carries the tag "Waiting", so input that arrives mid-animation is ignored.
 * SetPropertyInt writes an integer to the parameter named in m_PropertyName without that check.
 * The string overloads use one name both as layer name and parameter name. The XrEventArgsBehavior
 * overloads read separate "Layer" and "Name" entries from its key-value list.
 */
using UnityEngine;

namespace CalraTo.XR.EventSystem
{
    /// <summary>
    /// Animator for animating specific <b>boolean</b> or <b>integer</b> selected in m_PropertyName.
    /// Animation is executed only if current animation state has set tag "Waiting".
    /// Used for buttons to do animation.
    /// </summary>
    public class XrAnimatorHelper : MonoBehaviour
    {
        public string m_PropertyName;
        private Animator m_Animator;

        private void Awake()
        {
            // Cached once in Awake, so every method needs an Animator on the same GameObject.
            m_Animator = gameObject.GetComponent<Animator>();
        }

        public void SetAnimatorBoolToTrue(string name)
        {
            // The same string selects the layer and the parameter, so the layer must be named like
            // the bool it drives.
            int layerID = m_Animator.GetLayerIndex(name);

            if (m_Animator.GetCurrentAnimatorStateInfo(layerID).IsTag("Waiting"))
            {
                m_Animator.SetBool(name, true);
            }
        }

        public void SetAnimatorBoolToTrue(XrEventArgsBehavior args)
        {
            // With Layer = "Door" and Name = "IsOpen", the Door layer's state is checked and
            // IsOpen is set.
            int layerID = m_Animator.GetLayerIndex(args.GetValue("Layer"));

            if (m_Animator.GetCurrentAnimatorStateInfo(layerID).IsTag("Waiting"))
            {
                m_Animator.SetBool(args.GetValue("Name"), true);
            }
        }

        public void SetAnimatorBoolToFalse(string name)
        {
            int layerID = m_Animator.GetLayerIndex(name);

            if (m_Animator.GetCurrentAnimatorStateInfo(layerID).IsTag("Waiting"))
            {
                m_Animator.SetBool(name, false);
            }
        }

        public void SetAnimatorBoolToFalse(XrEventArgsBehavior args)
        {
            int layerID = m_Animator.GetLayerIndex(args.GetValue("Layer"));

            if (m_Animator.GetCurrentAnimatorStateInfo(layerID).IsTag("Waiting"))
            {
                m_Animator.SetBool(args.GetValue("Name"), false);
            }          
        }

        public void ToggleAnimatorBool(string name)
        {
            int layerID = m_Animator.GetLayerIndex(name);

            if (m_Animator.GetCurrentAnimatorStateInfo(layerID).IsTag("Waiting"))
            {
                bool value = m_Animator.GetBool(name);
                m_Animator.SetBool(name, !value);
            }
        }

        public void SetPropertyInt(int value)
        {
            m_Animator.SetInteger(m_PropertyName, value);
        }
    }
}
