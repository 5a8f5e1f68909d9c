/*
 * A message box with a title, a message, and OK and close buttons. Init fills in the texts, wires
 * the buttons, sizes the window height to the content and shows it. OK runs the optional callback
 * before hiding, while close only hides.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

namespace CalraTo.Utils
{
    public class MessageBoxView : MonoBehaviour
    {
        #region Member variables

        [SerializeField] Text m_TxtTitle;

        [SerializeField] Text m_TxtMessage;

        [SerializeField] Button m_BtnClose;

        [SerializeField] Button m_BtnOk;

        [SerializeField] RectTransform m_WindowObject;

        Action m_Callback;

        #endregion


        #region Public methods

        public void Init(string title, string message, Action callback = null)
        {
            m_Callback = callback;

            m_BtnClose.onClick.AddListener(() => { CloseWindow();});
            m_BtnOk.onClick.AddListener(() => { Accept();});

            m_TxtTitle.text = title;
            m_TxtMessage.text = message;

            ResizeWindow();

            gameObject.SetActive(true);
        }

        #endregion

        void CloseWindow()
        {
            gameObject.SetActive(false);
        }

        void Accept()
        {
            // The callback runs before the box hides, so it can still read the box's state.
            m_Callback?.Invoke();

            CloseWindow();
        }

        void ResizeWindow()
        {
            // Height is fixed padding plus the content; for example, a 30-unit title and a
            // 100-unit message give 36.75 + 30 + 100 + 72 = 238.75. The width is left unchanged.
            float height = 36.75f + m_TxtTitle.rectTransform.rect.height + m_TxtMessage.preferredHeight + 72f;

            m_WindowObject.sizeDelta = new Vector2(m_WindowObject.sizeDelta.x, height);
        }
    }
}
