/*
 * Switches the content type of the attached InputField. SetType applies the new type and then
 * cycles the GameObject's active state. The parameterless SetType… methods each fix one content
 * type and forward to SetType.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Utilities
{
    [RequireComponent(typeof(InputField))]
    public class InputFieldTypeSetter : MonoBehaviour
    {
        InputField m_InputField;

        void Awake()
        {
            // RequireComponent guarantees the InputField exists. SetType depends on this
            // reference, so it must not run before Awake.
            m_InputField = GetComponent<InputField>();
        }

        public void SetType(InputField.ContentType type)
        {
            m_InputField.contentType = type;

            // Deactivating and reactivating runs OnDisable and OnEnable on this object, its other
            // components and its children, not only on the field.
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        public void SetTypeStandart()
        {
            SetType(InputField.ContentType.Standard);
        }

        public void SetTypePassword()
        {
            SetType(InputField.ContentType.Password);
        }

        public void SetTypePin()
        {
            SetType(InputField.ContentType.Pin);
        }

        public void SetTypeEmain()
        {
            SetType(InputField.ContentType.EmailAddress);
        }

        public void SetTypeInt()
        {
            SetType(InputField.ContentType.IntegerNumber);
        }

        public void SetTypeFloat()
        {
            SetType(InputField.ContentType.DecimalNumber);
        }
    }
}
