/*
 * Switches a button's image between a normal and an inactive sprite. Each time the state is set to
 * NORMAL, a timer restarts; after m_InactiveTimer seconds it sets the state to INACTIVE. Hovering
 * the mouse keeps setting NORMAL, so the countdown effectively begins when the pointer leaves.
 * Awake must run first, because the setter uses the image found there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Utils
{
    /// <summary>
    /// Background for buttons: normal and inactive state.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class AutoStateButton : MonoBehaviour
    {
        /// <summary>
        /// The states.
        /// </summary>
        public enum ButtonStates
        {
            NORMAL,
            INACTIVE
        }

        [SerializeField]
        Sprite m_NormalStateSprite;
        [SerializeField]
        Sprite m_InactiveStateSprite;
        ButtonStates m_State;
        [SerializeField]
        float m_InactiveTimer;

        Button m_Button { get; set; }
        Image m_Image { get; set; }
        Coroutine m_InactiveCoroutine { get; set; }

        void Awake()
        {
            m_Button = GetComponent<Button>();
            // GetComponentInChildren also searches this GameObject, so an Image here is used
            // before any child's.
            m_Image = GetComponentInChildren<Image>();
            // Setting NORMAL in Awake starts the inactivity timer straight away.
            State = ButtonStates.NORMAL;
        }

        public ButtonStates State
        {
            get
            {
                return m_State;
            }
            set
            {
                if (value == ButtonStates.NORMAL)
                {
                    m_State = ButtonStates.NORMAL;
                    m_Image.sprite = m_NormalStateSprite;
                    StartInactiveTimer();
                }
                else if (value == ButtonStates.INACTIVE)
                {
                    m_State = ButtonStates.INACTIVE;
                    m_Image.sprite = m_InactiveStateSprite;
                }
                else
                {
                    m_State = ButtonStates.NORMAL;
                    m_Image.sprite = m_NormalStateSprite;
                    StartInactiveTimer();
                }
            }
        }

        void StartInactiveTimer()
        {
            // The previous countdown is stopped first, so only one timer is ever running.
            if (m_InactiveCoroutine != null)
            {
                StopCoroutine(m_InactiveCoroutine);
                m_InactiveCoroutine = null;
            }

            m_InactiveCoroutine = StartCoroutine(InactiveCoroutine(m_InactiveTimer));
        }

        IEnumerator InactiveCoroutine(float timer)
        {
            yield return new WaitForSeconds(timer);
            State = ButtonStates.INACTIVE;
        }

        /// <summary>
        /// Unity calls this every frame while the pointer is over the object, so the timer keeps
        /// restarting during a hover.
        /// </summary>
        void OnMouseOver()
        {
            State = ButtonStates.NORMAL;
        }

    }

}
